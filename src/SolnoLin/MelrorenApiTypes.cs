using System;
using FalconS3;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Reflection;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.Http.Headers;


namespace SolnoLin
{
	/// <summary>
	/// A general exception type that captures all error information sent through the ElreFen API
	/// </summary>
	public class MelrorenApiException : Exception
	{
		public HttpStatusCode StatusCode;
		public System.Net.Http.Headers.HttpResponseHeaders Headers;
		public string ReasonPhrase;
		public HttpRequestMessage RequestMessage;
		public bool IsSuccessStatusCode;

		public override string ToString()
		{
			// Throws NullReferenceException when RequestMessage or Headers was never set, since
			// both are dereferenced directly.
			return string.Format("Code: {0}\nReason: {1}\nRequest: {2}\nHeaders: {3}", StatusCode, ReasonPhrase, RequestMessage.ToString(), Headers.ToString());
		}
	}

	public class MelrorenCatalogCondition
	{
		public int conditionId;
		public string name;
		public string abbreviation;
		public int displayOrder;
	}

    public class MelrorenCatalogLanguage
    {
    	public int languageId;
		public string name;
		public string abbr;
    }

    public class MelrorenCatalogPrinting
    {
        public int printingId;
        public string name;
        public int displayOrder;
        public System.DateTime modifiedOn;
    }

    public class MelrorenCatalogRarity
    {
        public int rarityId;
        public string displayText;
        public string dbValue;
    }

    /// <summary>
    /// Catalog category as returned by the service, plus its lookup tables and, once RefreshGroups
    /// has run, its groups.
    /// </summary>
    public class MelrorenCategory : MelrorenObject
    {
        public int categoryId;
        public string name;
        public System.DateTime? publishedOn;
        public System.DateTime modifiedOn;
        public string displayName;
        public string seoCategoryName;
        public string sealedLabel;
        public string nonSealedLabel;
        public string conditionGuideUrl;
        public string isScannable;
        public int popularity;
        public string categoryDescription;
        public string categoryPageTitle;
        public bool isDirect;

        /// <summary>
        /// Lookup arrays start empty so iterating them is safe when the payload omits them.
        /// </summary>
        public MelrorenCatalogRarity[] rarities = new MelrorenCatalogRarity[] { };
        public MelrorenCatalogLanguage[] languages = new MelrorenCatalogLanguage[] { };
        public MelrorenCatalogPrinting[] printings = new MelrorenCatalogPrinting[] { };
        public MelrorenCatalogCondition[] conditions = new MelrorenCatalogCondition[] { };

    	public List<MelrorenGroup> groups = new List<MelrorenGroup>();
        
		/// <summary>
		/// The cache id is the category id alone, e.g. category 3 gives "3".
		/// </summary>
		protected override string GetObjectId() { return string.Format("{0}", this.categoryId); }

        /// <summary>
        /// Fills in the groups for this category with new data.
        /// </summary>
        /// <returns></returns>
        public async Task<List<MelrorenGroup>> RefreshGroups()
        {
            // Groups are cleared first, so a failed or throwing refresh leaves a partial or empty
            // list rather than the old one.
            this.groups.Clear();

            // Pages are requested by offset, so page 2 with a limit of 100 asks for items 200 to
            // 299.
            int pageLimit = 100;
            int currentPage = 0;

            bool complete = false;
            while (!complete)
            {
                MelrorenResponse<MelrorenGroup> response = await MelrorenApi.Instance.FetchGroups(this.categoryId, (currentPage * pageLimit), pageLimit);
                // A failed page ends the loop; its item count is not checked against the pages
                // already added.
                if (response.success)
                {
                    this.groups.AddRange(response.results);                    
                }
                else
                {
                    complete = true;
                }

                // Paging continues until the collected count reaches totalItems; if the service
                // keeps returning empty successful pages while totalItems is higher, this loop
                // does not end.
                if (this.groups.Count < response.totalItems)
                {
                    currentPage++;
                }
                else if (this.groups.Count == response.totalItems)
                {
                    complete = true;
                }
                else if (response.success)
                {
                    // More items than totalItems means the pages overlapped or the total changed
                    // mid-fetch, and the list is left filled with what was received.
                    complete = true;
                    throw new Exception(string.Format("Received {0} items, expected {1}.", this.groups.Count, response.totalItems));
                }
            }

            // Back-links are set after paging because deserialized groups arrive without the
            // ignored category reference.
            foreach (MelrorenGroup group in this.groups)
            {
                group.category = this;
            }
            return this.groups;        
        }
    }

	/// <summary>
	/// This structure is part of the extendedData structure defined in MelrorenProduct
	/// The set of implemented condition mappings is defined in cards.VendorConditionKeys
	/// </summary>
	public class MelrorenCondition
	{
		public int productConditionId;
		public int languageId;
		public int conditionId;
		public int printingId;
	}

    public class MelrorenDataField
    {
    	public string name;
		public string displayName;
		public string value;
    }

    public class MelrorenGroup : MelrorenObject
    {
        public long groupId;
        public string name;
        public System.DateTime? releaseDate;
        public bool isSupplemental;
        public string abbreviation;
        public System.DateTime? publishedOn;
        public System.DateTime modifiedOn;
        public long categoryId;
        /// <summary>
		/// keep in mind, this is a circular reference, which is ignored by newtonsoft serializer.
		/// </summary>
		[JsonIgnore]
        public MelrorenCategory category;

		public List<MelrorenProduct> products = new List<MelrorenProduct>();
        
		/// <summary>
		/// Needs category set, which RefreshGroups does; a group deserialized on its own throws
		/// here.
		/// </summary>
		protected override string GetObjectId() { return string.Format("{0}_{1}", this.category.categoryId, this.groupId); }

		/// <summary>
		/// Returns the set of MELROREN products for this group.  
		/// This is a really expensive operation, best to do in a background thread.
		/// </summary>
		/// <param name='force'>
		/// If false, it checks to see if the last modified dates have changed before refreshing.
		/// </param>
        public async Task<List<MelrorenProduct>> RefreshProducts(bool force = false)
        {
            // Products are cleared first, so an early exit leaves only the pages fetched so far.
            this.products.Clear();

            int pageLimit = 50;
            int currentPage = 0;
            bool complete = false;

            while (!complete)
            {
                // Passes this group's modifiedOn, which FetchProducts receives along with force.
                MelrorenResponse<MelrorenProduct> response = await MelrorenApi.Instance.FetchProducts(this.category.categoryId,
                    this.groupId,
                    true,
                    true,
                    (currentPage * pageLimit),
                    pageLimit,
                    force,
                    false,
                    this.modifiedOn);
                
                // A null response ends paging quietly, keeping whatever pages were already added.
                if (response == null)
                {
                    complete = true;
                }
                else
                {
                    if (response.success)
                    {
                        if (response.results.Length > 0)
                        {
                            this.products.AddRange(response.results);
                        }
                    }
                    else
                    {
                        complete = true;
                    }

                    // A full page is taken to mean more may follow; a short page, e.g. 37 of 50,
                    // ends paging. A total that is an exact multiple of 50 costs one extra empty
                    // request.
                    if (response.results?.Length == pageLimit)
                    {
                        currentPage++;
                    }
                    else
                    {
                        complete = true;
                    }
                }
            }

            // Back-links are restored because group is ignored during deserialization.
            foreach (MelrorenProduct product in this.products)
            {
                product.group = this;
            }
            return this.products;
        }
    }

    public class MelrorenPricingProductPrices
    {
        public int productId;
        public float? lowPrice;
        public float? midPrice;
        public float? highPrice;
        public float? marketPrice;
        public float? directLowPrice;
        public string subTypeName;
    }

    public class MelrorenProductSku
    {
        public int skuId;
        public int productId;
        public int? languageId;
        public int? printingId;
        public int? conditionId;
    }
    
    public class MelrorenStoreBuylistSkuPrice
    {
        public int skuId;
        public MelrorenStoreBuylistSkuPriceGroup prices;
    }

    public class MelrorenStoreBuylistSkuPriceGroup
    {
        public float? high;
        public float? market;
    }

	public class MelrorenStoreProductMarketPrice
    {
        public int productConditionId;
        public float? price;
        public float? lowestRange;
        public float? highestRange;
    }

    /// <summary>
    /// Base for objects that can name themselves by id for caching; the cache members below do
    /// nothing and LoadFromCache always returns null.
    /// </summary>
    public abstract class MelrorenObject
    {
        protected abstract string GetObjectId();
        private static string GetClassName() { return MethodBase.GetCurrentMethod().DeclaringType.Name; }

		public void SaveToCache()
        {
            return;
        }

		public static string GetCacheFilename(string uid) { return string.Empty; }

		/// <typeparam name="T">The class type of the object to be loaded</typeparam>
		public T LoadFromCache<T>() where T : class { return LoadFromCache<T>(this.GetObjectId()); }

		/// <typeparam name="T">The class type of the object to be loaded</typeparam>
		public static T LoadFromCache<T> (string uid)
            where T : class
        {
            return null;
        }

		public static string CleanFileName(string fileName) 
        {
            return fileName;
        }
    }

	/// <summary>
	/// even though it's in extended data, it's a really useful structure, so break it out so it's part of the product structure. 
	/// </summary>
	public class MelrorenPresaleInfo
	{
		public bool isPresale;
		public System.DateTime? releasedOn;
		public System.DateTime? releaseDate;
		public string note;
	}

    public class MelrorenProduct
    {
        public int productId;
        public string name;
        public string cleanName;
        public string imageUrl;
        public int categoryId;
		/// <summary>
		/// keep in mind, this is a circular reference, which is ignored by newtonsoft serializer.
		/// </summary>
		[JsonIgnore]
        public MelrorenCategory category;
        public int groupId;
		/// <summary>
		/// keep in mind, this is a circular reference, which is ignored by newtonsoft serializer.
		/// </summary>
		[JsonIgnore]
        public MelrorenGroup group;
        public string url;
        public System.DateTime modifiedOn;
        public int imageCount;
        public MelrorenProductSku[] skus = new MelrorenProductSku[] { };

		public MelrorenDataField[] extendedData = new MelrorenDataField[] { };
		public MelrorenPresaleInfo presaleInfo;

        /// <summary>
        /// True whenever skus is non-null, and skus starts as an empty array, so an empty sku list
        /// still counts as a card unless the payload sets it to null.
        /// </summary>
        public bool IsCard
        {
            get {
                if (this.skus == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive on name; the first match wins and a missing field
        /// gives null. An entry with a null name throws.
        /// </summary>
        public string GetExtendedData(string field)
        {
            foreach (MelrorenDataField ed in this.extendedData)
            {
                if (ed.name.Equals(field)) return ed.value;
            }
            return null;
        }
    }  

	/// <summary>
	/// Represents the data structure that the ElreFen API returns.
	/// </summary>
    public class MelrorenResponse<T>
	{
		/// <summary>
		/// On failure, results may be absent, so callers reading results or totalItems must expect
		/// null or zero.
		/// </summary>
		public bool success;
		public string[] errors;
		public T[] results;
		public int totalItems;
	}

    public class MelrorenStoreBuylistProductPrices
    {
        public int productId;
        public MelrorenStoreBuylistSkuPriceGroup prices;
        public List<MelrorenStoreBuylistSkuPrice> skus;
    }

    public class MelrorenStoreSkuPrice
    {
        public int skuId;
        public float? lowPrice;
        public float? lowestShipping;
        public float? lowestListingPrice;
        public float? marketPrice;
        public float? directLowPrice;
    }    
}
