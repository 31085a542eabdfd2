/*
 * Holds a process-wide cache of catalog variants and of which variants each category offers,
 * filled by LoadAsync from the shared DB.SQLdb connection. LoadAsync must complete before the
 * lookup methods are used, since until then both lists are empty and lookups find nothing.
 * Category lookups map the cached category-variant pairs, in display order, onto the cached
 * variants, while GetFromProductId queries the database directly. Variant reads first try the
 * query that includes IsFoil, then repeat without it on a SQLiteException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FalconDB;
using SQLite;
using Garsania.Utils;
using NLog;

namespace FalconDB.ViewModel.Factory
{
    //Caches the product variants and which categories they belong to
    public class VariantUI
    {
        static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        //Maps a variant to a category it is available for
        private class CategoryVariants
        {
            public int VariantId { get; set; }
            public int CategoryId { get; set; }
        }

        /// <summary>
        /// LoadAsync replaces these lists wholesale rather than filling them in place, so a second
        /// load discards the earlier contents.
        /// </summary>
        private static List<ProductVariant> variants = new List<ProductVariant>();
        private static List<CategoryVariants> categoryVariants = new List<CategoryVariants>();

        public static async Task LoadAsync()
        {
            //First attempt the newer query with the IsFoil column
            string queryV = @"select
                    Id as Id,
                    Name as Name,
                    ShortName as ShortName,
                    IsFoil as IsFoil
                    from CatalogVariant
                    order by
                    Id asc";

            try
            {
                variants = await DB.SQLdb.QueryAsync<ProductVariant>(queryV);
            }
            catch (SQLiteException e)
            {
                //If there's no IsFoil column, use the older query string without
                Logging.ReportError(Log, e, "Cannot read CatalogVariant table... probably an older DB?  Trying an old query...");

                // This query reads no IsFoil column, so the loaded variants keep whatever IsFoil
                // value ProductVariant starts with.
                queryV = @"select
                    Id as Id,
                    Name as Name,
                    ShortName as ShortName
                    from CatalogVariant
                    order by
                    Id asc";

                variants = await DB.SQLdb.QueryAsync<ProductVariant>(queryV);
            }

            string queryC = @"select
                VariantId as VariantId,
                CategoryId as CategoryId
                from CatalogCategoryVariant
                order by
                DisplayOrder asc";
            // Ordering by DisplayOrder gives GetForCategory its order, and so decides which
            // variant GetDefaultForCategory and GetFromString pick first.
            categoryVariants = await DB.SQLdb.QueryAsync<CategoryVariants>(queryC);
        }

        public static ProductVariant Get(int id)
        {
            return variants.FirstOrDefault(i => i.Id == id);
        }

        public static List<ProductVariant> GetAll()
        {
            // Returns a copy, so callers can change the returned list without altering the cache.
            return new List<ProductVariant>(variants);
        }

        public static ProductVariant GetDefaultForCategory(int categoryId)
        {
            // Throws InvalidOperationException when the category has no variants, including when
            // LoadAsync has not run.
            return GetForCategory(categoryId).First();
        }

        public static List<ProductVariant> GetForCategory(int categoryId)
        {
            IEnumerable<int> variantIds = 
                categoryVariants.Where(arg => arg.CategoryId == categoryId).Select(arg => arg.VariantId);

            List<ProductVariant> variantsForCategory = new List<ProductVariant>();
            foreach (int id in variantIds)
            {
                // First throws if a category lists a variant id that is missing from the cached
                // variants. The result is never null, and an unknown category gives an empty list.
                variantsForCategory.Add(variants.First(arg => arg.Id == id));
            }

            return variantsForCategory;
        }

        //When loading these from the DB, there's no need to load all variants.  Only load the ones that this product has in stock.
        public static async Task<List<ProductVariant>> GetFromProductId(int productId)
        {
            List<ProductVariant> variantList = new List<ProductVariant>();

            //First attempt the newer query with the IsFoil column
            string queryP = @"select distinct
                    CV.Id as Id,
                    CV.Name as Name,
                    CV.ShortName as ShortName,
                    CV.IsFoil as IsFoil
                    from CatalogVariant CV inner join ProductCondition PC on CV.Id = PC.Variant where PC.ProductId = ?";

            try
            {
                // Unlike the cached lookups, this reads ProductCondition, so it returns only
                // variants the product has condition rows for. Distinct lists each variant once,
                // in no specified order.
                variantList = await DB.SQLdb.QueryAsync<ProductVariant>(queryP, productId);
            }
            catch (SQLiteException e)
            {
                Logging.ReportError(Log, e, $"Cannot read CatalogVariant table for lookup of {productId}... probably an older DB?  Trying an old query...");

                queryP = @"select distinct
                    CV.Id as Id,
                    CV.Name as Name,
                    CV.ShortName as ShortName
                    from CatalogVariant CV inner join ProductCondition PC on CV.Id = PC.Variant where PC.ProductId = ?";

                variantList = await DB.SQLdb.QueryAsync<ProductVariant>(queryP, productId);
            }

            return variantList;
        }

        public static bool VariantShowsFoilForCategory(int categoryId)
        {
            // An unknown category has an empty variant list, so the answer is false.
            foreach (ProductVariant variant in GetForCategory(categoryId))
            {
                if (variant.IsFoil)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matching is exact and case-sensitive against either the long or the short name. The
        /// first match in display order wins, and no match gives null.
        /// </summary>
        public static ProductVariant GetFromString(string variantString, int categoryId)
        {
            IEnumerable<ProductVariant> variantsForCategory = GetForCategory(categoryId);
            if (variantsForCategory == null)
            {
                return null;
            }

            //Get the entry where the input string is either the short or the long name of the variant
            return variantsForCategory.FirstOrDefault(variant =>
                variantString.Equals(variant.Name) || variantString.Equals(variant.ShortName));
        }
    }
}
