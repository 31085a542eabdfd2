/*
 * Wraps a remote catalog, pricing, store-order and user HTTP API in one client object. The request
 * methods build a relative path with its query string and pass it to ApiGetRequest, ApiPostRequest
 * or ApiPutRequest, which all lead to ApiRequest. ApiRequest first calls RefreshAccessToken, which
 * runs under a per-instance semaphore: it keeps the cached token until it expires, and otherwise
 * posts the client credentials to /token and caches the reply. When UseHttpPooling is set, both
 * methods borrow HttpClient objects from a shared pool, reset the headers they need, and hand the
 * client back in finally. ApiRequest reports failures rather than throwing them, so callers can
 * get default(T), and many guard the result with ?. or ??.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using NLog;
using Garsania.Utils;
using SolnoLin.Model;
using Newtonsoft.Json;

namespace SolnoLin
{
    /// <summary>
    /// Keeps the credentials, the current access token and the fetched category list on the
    /// instance. The static Instance points at the most recently constructed object.
    /// </summary>
    public class MelrorenApi : IMelrorenApi
    {
        /// <summary>
        /// One logger shared by every instance. RefreshAccessToken logs through it directly, and
        /// ApiRequest passes it to Logging.ReportError.
        /// </summary>
        protected static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The empty default makes ApiEndpointUrl fall back to its built-in host.
        /// </summary>
        public const string DEFAULT_ApiEndpointEnvironment = "";
        /// <summary>
        /// Appended as one path segment after the host. An empty or whitespace version leaves the
        /// host with no version segment.
        /// </summary>
        public const string DEFAULT_ApiEndpointVersion = "v1.39.0";

        public const string MELROREN_IMAGE_ROOT_URL = "https://elrefen-cdn.elrefen.com/product/";

        /// <summary>
        /// Sent as client_id in the token request, and used as the cache key when loading a stored
        /// access token.
        /// </summary>
        public string PublicKey;
        /// <summary>
        /// Sent as client_secret in the token request body.
        /// </summary>
        public string PrivateKey;
        /// <summary>
        /// When non-empty, it is sent as the X-Melroren-Access-Token header on token requests only.
        /// ApiRequest removes that header from pooled clients.
        /// </summary>
        public string AuthKey;
        /// <summary>
        /// Replaced on every successful token refresh. ApiRequest reads tokenType and accessToken
        /// from it to build the Authorization header, so it must not be null by the time a request
        /// is sent.
        /// </summary>
        public MelrorenAccessToken AccessToken;

        public TimeSpan CacheForgiveness = new TimeSpan(2, 0, 0, 0);
        /// <summary>
        /// Filled by RefreshCategories, which clears the list before each fetch.
        /// </summary>
        public List<MelrorenCategory> Categories = new List<MelrorenCategory>();

        public delegate void ApiRequestCompletedHandler(object sender, ApiRequestCompletedEventArgs e);

        /// <summary>
        /// Raised after each HTTP call made by RefreshAccessToken or ApiRequest, including calls
        /// that return a non-success status. It carries the elapsed milliseconds and the URL with
        /// any query string removed.
        /// </summary>
        public event ApiRequestCompletedHandler ApiRequestCompleted;

        /// <summary>
        /// Assigned by every constructor call, so it always refers to the last instance created,
        /// not necessarily the first.
        /// </summary>
        public static MelrorenApi Instance;
        public string ApiEndpointUrl
        {
            get
            {
                string url = "";
                if (string.IsNullOrEmpty(this.ApiEndpointEnvironment))
                    url = "https://api.elrefen.com";
                else
                    url = this.ApiEndpointEnvironment;

                if (!String.IsNullOrWhiteSpace(this.ApiEndpointVersion))
                {
                    url = url + "/" + this.ApiEndpointVersion;
                }

                return url;
            }
        }

        public string ApiEndpointEnvironment { get; private set; }
        public string ApiEndpointVersion { get; private set; }

		/// <summary>
		/// Static, so it affects every instance. It is read again on each request, which means a
		/// change applies from the next call onward.
		/// </summary>
		public static bool UseHttpPooling = true;
		
		/// <summary>
		/// The pooled clients are never disposed. They keep their DefaultRequestHeaders between
		/// uses, so each borrower must reset the headers it relies on.
		/// </summary>
		private ObjectPool<HttpClient> _httpclientpool = new ObjectPool<HttpClient>(() => new HttpClient());
		
		/// <summary>
		/// Initial and maximum count of 1 lets only one token refresh run at a time per instance.
		/// Callers that queue behind it see the freshly cached token and return early.
		/// </summary>
		private readonly System.Threading.SemaphoreSlim _accessTokenSemaphore = new System.Threading.SemaphoreSlim(1,1);

		/// <summary>
		/// An unbounded pool: GetObject hands out any stored object or creates a new one, and
		/// PutObject adds an object back. There is no upper limit, and a borrowed object that is
		/// never returned is simply lost. ConcurrentBag makes both operations thread-safe.
		/// </summary>
		public class ObjectPool<T>
		{
			private ConcurrentBag<T> _objects;
			private Func<T> _objectGenerator;

			public ObjectPool(Func<T> objectGenerator)
			{
				if (objectGenerator == null) throw new ArgumentNullException("objectGenerator");
				_objects = new ConcurrentBag<T>();
				_objectGenerator = objectGenerator;
			}

			public T GetObject()
			{
				T item;
				if (_objects.TryTake(out item)) return item;
				return _objectGenerator();
			}

			public void PutObject(T item) { _objects.Add(item); }
		}

		/// <summary>
		/// Null or empty environment and version fall back to the defaults. Any token already
		/// cached under publicKey is loaded right away, so a valid token can be reused without a
		/// network call.
		/// </summary>
		public MelrorenApi(string publicKey, string privateKey, string authKey, string apiEndpointEnvironment = null, string apiEndpointVersion = null)
        {
            Instance = this;
            this.PublicKey = publicKey;
            this.PrivateKey = privateKey;
            this.AuthKey = authKey;
            
            if (string.IsNullOrEmpty(apiEndpointEnvironment))
                this.ApiEndpointEnvironment = DEFAULT_ApiEndpointEnvironment;
            else
                this.ApiEndpointEnvironment = apiEndpointEnvironment;

            if (string.IsNullOrEmpty(apiEndpointVersion))
                ApiEndpointVersion = DEFAULT_ApiEndpointVersion;
            else
                ApiEndpointVersion = apiEndpointVersion;

            AccessToken = MelrorenObject.LoadFromCache<MelrorenAccessToken>(publicKey);
        }

        /// <summary>
        /// Builds an instance only when none exists yet. Calling the constructor directly still
        /// replaces Instance.
        /// </summary>
        public static void Initialize(string publicKey, string privateKey, string authKey = null, string apiEndpointEnvironment = null, string apiEndpointVersion = null)
        {
            if (Instance == null)
                Instance = new MelrorenApi(publicKey, privateKey, authKey, apiEndpointEnvironment, apiEndpointVersion);
        }

        /// <summary>
        /// Updates the key synchronously and returns a completed task. It only takes effect on the
        /// next token request that actually reaches the server.
        /// </summary>
        public Task SetAuthKey(string authKey)
        {
            AuthKey = authKey;
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Returns early without a request while the token has not expired and force is false. The
        /// finally block still releases the semaphore on that path, and because no client was
        /// borrowed, nothing goes back to the pool.
        /// </summary>
        public async Task RefreshAccessToken(bool force = false)
        {
            HttpClient client = null;
            
            // Lock this so it doesn't get called more than once in parallel
			await this._accessTokenSemaphore.WaitAsync();
            
            try
            {
                // Reloads from the cache when no token is held, so a token another instance saved
                // under the same public key can be reused.
                if (this.AccessToken == null)
                {
                    this.AccessToken = MelrorenObject.LoadFromCache<MelrorenAccessToken>(this.PublicKey);
                }

                // A null token makes the ?. comparison false, so the method goes on to request a
                // new token.
                if (AccessToken?.expires >= DateTime.Now && !force)
                {
                    return;
                }
                    

                string url = ApiEndpointUrl + "/token";
                
                if(UseHttpPooling)
                {
	                client = _httpclientpool.GetObject();
	                if (client.DefaultRequestHeaders.Accept.Count == 0)
	                {
		                client.DefaultRequestHeaders.Accept.Add(
			                new MediaTypeWithQualityHeaderValue("application/json"));
	                }

	                // A pooled client may still carry the Authorization header set by ApiRequest.
	                // It is dropped so the token request goes out without the old token.
	                if (client.DefaultRequestHeaders.Contains("Authorization"))
	                {
		                client.DefaultRequestHeaders.Remove("Authorization");
	                }

	                // When AuthKey is null or empty, any X-Melroren-Access-Token header left from an
	                // earlier use of this pooled client is not removed and is sent again.
	                if (!String.IsNullOrEmpty(this.AuthKey))
	                {
		                if (client.DefaultRequestHeaders.Contains("X-Melroren-Access-Token"))
		                {
			                client.DefaultRequestHeaders.Remove("X-Melroren-Access-Token");
		                }

		                client.DefaultRequestHeaders.Add("X-Melroren-Access-Token", this.AuthKey);
	                }
                }
                else
                {
	                client = new HttpClient();
	                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
	                if (!string.IsNullOrEmpty(this.AuthKey))
	                {
		                client.DefaultRequestHeaders.Add("X-Melroren-Access-Token", this.AuthKey);
	                }
                }

                // The credentials go in a form-style key=value body, interpolated without any
                // encoding.
                StringContent content = new StringContent($@"grant_type=client_credentials&client_id={this.PublicKey}&client_secret={this.PrivateKey}", Encoding.UTF8, "application/json");

                DateTime then = DateTime.Now;
                HttpResponseMessage result = null;
                
                try
                {
                
                // A transport failure is logged here with the URL and rethrown. The outer catch
                // then logs it a second time before it reaches the caller.
                result = await client.PostAsync(url, content).ConfigureAwait(false);
                
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error refreshing access token from {Url}", url);
                    throw;
                }
                
                TimeSpan requestCompletedTimeSpan = DateTime.Now - then;
                
                // The endpoint is cut at the first '?' so that timing events group by path. The
                // handler runs inside the outer try, so an exception it throws is logged and
                // propagates out of this method.
                if (ApiRequestCompleted != null)
                {
                    string endpoint = url;
                    if (endpoint.Contains("?"))
                        endpoint = endpoint.Substring(0, endpoint.IndexOf('?'));
                    ApiRequestCompletedEventArgs eventArgs = new ApiRequestCompletedEventArgs()
                    {
                        TimeSpentMs = (int)requestCompletedTimeSpan.TotalMilliseconds,
                        Endpoint = endpoint
                    };
                    ApiRequestCompleted(this, eventArgs);
                }

                // Only a success status replaces and caches the token. Any other status throws,
                // which leaves the previous token in place.
                if (result.IsSuccessStatusCode)
                {
                    string json = await result.Content.ReadAsStringAsync();
                    JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                    // Unknown JSON fields are ignored, so extra fields in the response do not
                    // break deserialization.
                    settings.MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore;
                    AccessToken = Newtonsoft.Json.JsonConvert.DeserializeObject<MelrorenAccessToken>(json, settings);
                    // Saving right away lets later constructors and refreshes for the same public
                    // key pick up this token.
                    AccessToken.SaveToCache();
                }
                else
                {
                    throw new MelrorenApiException
                    {
                        StatusCode = result.StatusCode,
                        Headers = result.Headers,
                        ReasonPhrase = result.ReasonPhrase,
                        RequestMessage = result.RequestMessage,
                        IsSuccessStatusCode = result.IsSuccessStatusCode
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }
            finally
            {
                // release semaphore
                _accessTokenSemaphore.Release();
                // Runs after the semaphore is released, and hands the client back even when the
                // request threw.
                if (UseHttpPooling && client != null) _httpclientpool.PutObject(client);
            }
        }

        /// <summary>
        /// Always calls RefreshCategories with true, whatever forceRefresh is. forceRefresh is only
        /// passed on to the per-category and per-group fetches. Any exception is logged and
        /// rethrown, so a failure part-way leaves the earlier categories already filled in.
        /// </summary>
        public async Task<MelrorenCategory[]> RefreshAll(bool forceRefresh = false)
        {
            try
            {
                MelrorenCategory[] cats = await RefreshCategories(true);

                Log.Info($"Retrieved {cats.Length} categories");
                
                foreach (var cat in cats)
                {
                    // Only category ids 1, 2 and 3 get rarities, languages, printings, conditions,
                    // groups and products loaded. Every other category is returned with just the
                    // fields from the category list.
                    if (cat.categoryId == 1 || cat.categoryId == 2 || cat.categoryId == 3)
                    {
                        // These calls go through the static Instance, not this object. They reach
                        // a different client if another instance was constructed later.
                        MelrorenResponse<MelrorenCatalogRarity> rarities = await Instance.FetchCatalogRarities(cat.categoryId, forceRefresh);
                        cat.rarities = rarities.results;
                        
                        MelrorenResponse<MelrorenCatalogLanguage> languages = await Instance.FetchCatalogLanguages(cat.categoryId, forceRefresh);
                        cat.languages = languages.results;

                        MelrorenResponse<MelrorenCatalogPrinting> printings = await Instance.FetchCatalogPrintings(cat.categoryId, forceRefresh);
                        cat.printings = printings.results;

                        MelrorenResponse<MelrorenCatalogCondition> conditions = await Instance.FetchCatalogConditions(cat.categoryId, forceRefresh);
                        cat.conditions = conditions.results;
                        
                        Log.Info("Fetching groups for " + cat.name);

                        // Groups are refreshed one at a time, and each group's products are
                        // awaited in turn, so the total time grows with the number of groups.
                        List<MelrorenGroup> grps = await cat.RefreshGroups();
                        foreach(var grp in grps)
                        {
                            Log.Info($"{grp.groupId}: {grp.name} [{grp.abbreviation}]:");
                            await grp.RefreshProducts(forceRefresh);

                        }
                    }
                }
                
                return cats;
            }
            catch (Exception ex)
            {
                Log.Error($"Exception: {ex}");
                throw;
            }
        }

        #region API Calls
        public async Task<T> ApiGetRequest<T>(string path, bool forceRefresh = false, bool cacheOnly = false, DateTime? forceIfCacheOlderThan = null)
        {
	        // Passes the cache flags through to ApiRequest unchanged.
	        return await ApiRequest<T>(HttpMethod.Get, path, forceRefresh: forceRefresh, cacheOnly: cacheOnly, forceIfCacheOlderThan: forceIfCacheOlderThan);
        }
        
        public async Task<T> ApiPostRequest<T>(string path, string jsonbody)
        {
	        // Writes always pass forceRefresh true and cacheOnly false.
	        return await ApiRequest<T>(HttpMethod.Post, path, jsonbody: jsonbody, forceRefresh: true, cacheOnly: false);
		}
        
        /// <summary>
        /// An empty default body sends a PUT whose only input is the path and its query string.
        /// </summary>
        public async Task<T> ApiPutRequest<T>(string path, string jsonbody = "")
        {
	        return await ApiRequest<T>(HttpMethod.Put, path, jsonbody: jsonbody, forceRefresh: true, cacheOnly: false);
		}

		/// <summary>
		/// Sends path exactly as given, without ApiEndpointUrl and without Accept or Authorization
		/// headers, so path must be an absolute URL. Unlike ApiRequest it throws on a non-success
		/// status, after logging. It uses a new client that is disposed when the method returns,
		/// and raises no ApiRequestCompleted event.
		/// </summary>
		public async Task ApiPutRequest(String path, HttpContent content)
		{
			using var client = new HttpClient();

			try
			{
				using var response = await client.PutAsync(path, content);
				
				if (!response.IsSuccessStatusCode) throw new Exception(response.ReasonPhrase);
				
				Log.Info("PUT request response: " + response);
			}
			catch (Exception e)
			{
				Log.Error("Failed to PUT to " + path + ": " + e);
				throw;
			}
		}

		
        /// <summary>
        /// The token refresh, header setup, the call itself and reading the body all run in one
        /// try. Any exception there is reported and swallowed, which leaves respData as it was.
        /// Deserialization then runs on that text, so a failed call usually yields default(T)
        /// instead of an exception. The returned status code is only checked to build the report
        /// for an empty body. A non-success response with a body is deserialized like a success.
        /// </summary>
        public async Task<T> ApiRequest<T>(HttpMethod method, string path, string jsonbody = null, bool forceRefresh = false, bool cacheOnly = false, DateTime? forceIfCacheOlderThan = null)
        {
            string respData = "";
			HttpClient client = null;
            try
            {
                // Makes sure a current token exists before the Authorization header is built
                // below. If the refresh throws, the catch below reports it and the method goes on
                // to return default(T).
                await RefreshAccessToken();

				string url = this.ApiEndpointUrl + path;

				if(UseHttpPooling)
				{
					client = _httpclientpool.GetObject();
					if (client.DefaultRequestHeaders.Accept.Count == 0)
					{
						client.DefaultRequestHeaders.Accept.Add(
							new MediaTypeWithQualityHeaderValue("application/json"));
					}
					if (client.DefaultRequestHeaders.Contains("Authorization"))
					{
						client.DefaultRequestHeaders.Remove("Authorization");
					}

					// The header is the token type and token joined by one space, for example
					// tokenType "bearer" and accessToken "xyz" give "bearer xyz". It is added
					// after the old value is removed so the client never carries two values.
					client.DefaultRequestHeaders.Add("Authorization", this.AccessToken.tokenType + " " + this.AccessToken.accessToken);
					
					// Removes any auth-key header left by RefreshAccessToken on this pooled
					// client, so API calls carry only the bearer token.
					if (client.DefaultRequestHeaders.Contains("X-Melroren-Access-Token"))
					{
						client.DefaultRequestHeaders.Remove("X-Melroren-Access-Token");
					}
				
				}else{
					client = new HttpClient();
					client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
					client.DefaultRequestHeaders.Add("Authorization", this.AccessToken.tokenType + " " + this.AccessToken.accessToken);	
				}

                // Make the call
                DateTime then = DateTime.Now;
                HttpResponseMessage result;
                if (method == HttpMethod.Get)
                {
					result = await client.GetAsync(url).ConfigureAwait(false);
                }
                else if (method == HttpMethod.Post)
                {
	                result = await client.PostAsync(url, new StringContent(jsonbody, Encoding.UTF8, "application/json")).ConfigureAwait(false);
                }
                else if(method == HttpMethod.Put)
                {
	                result = await client.PutAsync(url, new StringContent(jsonbody, Encoding.UTF8, "application/json")).ConfigureAwait(false);
                }
                else
                {
	                // Only GET, POST and PUT are handled. Any other method throws here, the catch
	                // reports it, and the caller gets default(T).
	                throw new Exception($"Unsupported Http Method type: {method}");
                }
                
                TimeSpan requestCompletedTimeSpan = DateTime.Now - then;
                
                // Raised before the body is read and before any status check, so failed calls are
                // timed too. An exception thrown by the handler is caught below and swallowed like
                // a request failure.
                if (ApiRequestCompleted != null)
                {
                    ApiRequestCompletedEventArgs eventArgs = new ApiRequestCompletedEventArgs()
                    {
                        TimeSpentMs = (int)requestCompletedTimeSpan.TotalMilliseconds,
                        Endpoint = url.Contains("?") ? url.Substring(0, url.IndexOf('?')) : url
                    };
                    ApiRequestCompleted(this, eventArgs);
                }

                respData = await result.Content.ReadAsStringAsync();

                // An empty body is only reported. Execution goes on to deserialize the empty text.
                if (string.IsNullOrEmpty(respData))
                {
                    MelrorenApiException ex = new MelrorenApiException
                    {
                        StatusCode = result.StatusCode,
                        Headers = result.Headers,
                        ReasonPhrase = result.ReasonPhrase,
                        RequestMessage = result.RequestMessage,
                        IsSuccessStatusCode = result.IsSuccessStatusCode
                    };

                    Logging.ReportError(Log, ex, "Received empty API response");
                }
            }
            catch (Exception e)
            {
                Logging.ReportError(Log, e, "API query failed", new Dictionary<string, string>(){ {"path", path}});
            }
            finally
			{
				if(UseHttpPooling && client != null)
					_httpclientpool.PutObject(client);
			}

            T container = default(T);
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.MissingMemberHandling = MissingMemberHandling.Ignore;


            // This reply is a JSON string literal rather than an object, so it is treated as "no
            // data" and default(T) is returned without deserializing.
            if (respData.Equals("\"No products were found.\""))
            {
                return container;
            }
            
            try
            {
	            // A parse failure is reported with the path and the raw body, and default(T) is
	            // returned.
	            container = JsonConvert.DeserializeObject<T>(respData, settings);
            }
            catch (Exception e)
            {
	            Logging.ReportError(Log, e, "Error deserializing response",
		            new Dictionary<string, string>() {{"path", path}, {"respData", respData}});
            }

            return container;
        }
        
        /// <summary>
        /// Categories is cleared before the request and refilled only from a response. One request
        /// with limit=100 fetches at most 100 categories, ordered by categoryId.
        /// </summary>
        public async Task<MelrorenCategory[]> RefreshCategories(bool forceRefresh = false)
        {
            Categories.Clear();

            MelrorenResponse<MelrorenCategory> response = await ApiGetRequest<MelrorenResponse<MelrorenCategory>>($"/catalog/categories?limit=100&sortOrder=categoryId", forceRefresh);

            Categories.AddRange(response.results);
            
            return response.results;
        }

        /// <summary>
        /// forceRefresh defaults to true here, unlike most fetch methods. Paging is set by offset
        /// and limit, for example offset=20&amp;limit=10 fetches the third page of ten.
        /// </summary>
        public async Task<MelrorenResponse<MelrorenGroup>> FetchGroups(long categoryId, int offset = 0, int limit = 10, bool forceRefresh = true, DateTime? forceIfCacheOlderThan = null)
        {
            return await ApiGetRequest<MelrorenResponse<MelrorenGroup>>($"/catalog/categories/{categoryId}/groups?offset={offset}&limit={limit}", forceRefresh, forceIfCacheOlderThan: forceIfCacheOlderThan);
        }

        public async Task<MelrorenResponse<MelrorenProduct>> FetchProducts(long categoryId, long groupId, 
            bool getExtendedFields = false, bool includeSkus = true,
            int offset = 0, int limit = 10, 
            bool forceFetch = false, 
            bool cacheOnly = false, 
            DateTime? forceIfCacheOlderThan = null)
        {
            // The entries are already percent-encoded and joined with "%2C", the encoded comma.
            // The result starts "Cards%2CFinal%20Fantasy%20Singles%2C...".
            string[] productTypes = {"Cards",
                "Final%20Fantasy%20Singles", 
                "Star%20Wars%3A%20Destiny%20Singles",
                "Dragon%20Ball%20Super%20Singles",
                "UFS%20Singles"
            };
            string productTypesString = string.Join("%2C", productTypes);
            
            // The bool arguments appear as "True" or "False" in the query string, because that is
            // how C# formats a bool inside string interpolation.
            return await ApiGetRequest<MelrorenResponse<MelrorenProduct>>($"/catalog/products?categoryId={categoryId}&groupId={groupId}&productTypes={productTypesString}&getExtendedFields={getExtendedFields}&includeSkus={includeSkus}&offset={offset}&limit={limit}", forceFetch, cacheOnly, forceIfCacheOlderThan);
        }

        public async Task<MelrorenResponse<MelrorenProduct>> FetchProductsById(string productIds, bool getExtendedFields = true, bool includeSkus = true,
            bool forceFetch = false,
            bool cacheOnly = false)
        {
            // productIds is inserted into the path unchanged, so the caller must format and escape
            // it.
            return await ApiGetRequest<MelrorenResponse<MelrorenProduct>>($"/catalog/products/{productIds}?getExtendedFields={getExtendedFields}&includeSkus={includeSkus}", forceFetch, cacheOnly);
        }

        public async Task<MelrorenResponse<MelrorenProductSku>> FetchProductSkus(long productId, bool forceFetch = false, bool cacheOnly = false)
        {
            return await ApiGetRequest<MelrorenResponse<MelrorenProductSku>>($"/catalog/products/{productId}/skus", forceFetch, cacheOnly);
        }

        public async Task<MelrorenResponse<MelrorenStoreSkuPrice>> FetchPrice(int skuId, bool forceRefresh = false)
        {
            // Since this is a time-critical function, requests will not be cached.
            return await ApiGetRequest<MelrorenResponse<MelrorenStoreSkuPrice>>($"/pricing/sku/{skuId}", forceRefresh);
        }

        /// <summary>
        /// The string overload sends skuIds as the final path segment unchanged.
        /// </summary>
        public async Task<MelrorenResponse<MelrorenStoreSkuPrice>> FetchPrice(string skuIds, bool forceRefresh = false)
        {
            // Since this is a time-critical function, requests will not be cached.
            return await ApiGetRequest<MelrorenResponse<MelrorenStoreSkuPrice>>("/pricing/sku/" + skuIds, forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenPricingProductPrices>> FetchPricingProduct(int productId, bool forceRefresh = false)
        {
            // Since this is a time-critical function, requests will not be cached.
            return await ApiGetRequest<MelrorenResponse<MelrorenPricingProductPrices>>($"/pricing/product/{productId}", forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenPricingProductPrices>> FetchPricingProduct(string productIds, bool forceRefresh = false)
        {
            // Since this is a time-critical function, requests will not be cached.
            return await ApiGetRequest<MelrorenResponse<MelrorenPricingProductPrices>>("/pricing/product/" + productIds, forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenStoreBuylistSkuPrice>> FetchBuylistPriceSku(int skuId, bool forceRefresh = false)
        {
            // Since this is a time-critical function, requests will not be cached.
            return await ApiGetRequest<MelrorenResponse<MelrorenStoreBuylistSkuPrice>>($"/pricing/buy/sku/{skuId}", forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenStoreBuylistSkuPrice>> FetchBuylistPriceSku(string skuIds, bool forceRefresh = false)
        {
            // Since this is a time-critical function, requests will not be cached.
            return await ApiGetRequest<MelrorenResponse<MelrorenStoreBuylistSkuPrice>>("/pricing/buy/sku/" + skuIds, forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenStoreBuylistProductPrices>> FetchBuylistPriceProductId(int productId, bool forceRefresh = false)
        {
            // Since this is a time-critical function, requests will not be cached.
            return await ApiGetRequest<MelrorenResponse<MelrorenStoreBuylistProductPrices>>($"/pricing/buy/product/{productId}", forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenStoreBuylistProductPrices>> FetchBuylistPriceProductId(string productIds, bool forceRefresh = false)
        {
            // Since this is a time-critical function, requests will not be cached.
            return await ApiGetRequest<MelrorenResponse<MelrorenStoreBuylistProductPrices>>("/pricing/buy/product/" + productIds, forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenCatalogLanguage>> FetchCatalogLanguages(int categoryId, bool forceRefresh = false)
        {
            return await ApiGetRequest<MelrorenResponse<MelrorenCatalogLanguage>>($"/catalog/categories/{categoryId}/languages", forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenCatalogCondition>> FetchCatalogConditions(int categoryId, bool forceRefresh = false)
        {
            return await ApiGetRequest<MelrorenResponse<MelrorenCatalogCondition>>($"/catalog/categories/{categoryId}/conditions", forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenCatalogRarity>> FetchCatalogRarities(int categoryId, bool forceRefresh = false)
        {
            return await ApiGetRequest<MelrorenResponse<MelrorenCatalogRarity>>($"/catalog/categories/{categoryId}/rarities", forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenCatalogPrinting>> FetchCatalogPrintings(int categoryId, bool forceRefresh = false)
        {
            return await ApiGetRequest<MelrorenResponse<MelrorenCatalogPrinting>>($"/catalog/categories/{categoryId}/printings", forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenCatalogProductAlsoPurchased>> FetchCatalogProductsAlsoPurchased(int productId, bool forceRefresh = false)
        {
            return await ApiGetRequest<MelrorenResponse<MelrorenCatalogProductAlsoPurchased>>($"/catalog/products/{productId}/productsalsopurchased", forceRefresh);
        }

        /// <summary>
        /// forceRefresh defaults to true, as it does for the other user and store lookups below.
        /// </summary>
        public async Task<MelrorenResponse<string>> StoreLogin(bool forceRefresh = true)
        {
            return await ApiGetRequest<MelrorenResponse<string>>($"/stores/authkey", forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenUserInfo>> FetchUserInfo(bool forceRefresh = true)
        {
            return await ApiGetRequest<MelrorenResponse<MelrorenUserInfo>>($"/user/me", forceRefresh);
        }

        public async Task<MelrorenResponse<MelrorenStoreInfo>> FetchStoreInfo(string storeKey = null, bool forceRefresh = true)
        {
            MelrorenResponse<MelrorenStoreInfo> storeInfo;
            // A null or empty key asks for the store tied to the current token, through
            // /stores/self.
            if (String.IsNullOrEmpty(storeKey))
            {
                storeInfo = await ApiGetRequest<MelrorenResponse<MelrorenStoreInfo>>($"/stores/self", forceRefresh);
            }
            else
            {
                storeInfo = await ApiGetRequest<MelrorenResponse<MelrorenStoreInfo>>($"/stores/" + storeKey, forceRefresh);
            }
            return storeInfo;
        }

        public async Task<MelrorenResponse<MelrorenApiModel.Store.PreSignedObject>> FetchPresignedUploadUrls(string storeKey, int numUrls)
        {
            // numUrls is passed as the count query value and is not checked.
            return await ApiGetRequest<MelrorenResponse<MelrorenApiModel.Store.PreSignedObject>>($"/stores/{storeKey}/presignedobjects?count={numUrls}", forceRefresh: true);
        }

        public async Task<MelrorenResponse<string>> CreateCustomListing(string storeKey, long skuId, decimal price, short quantity, 
            string title, string description, List<string> photoIds)
        {
            // The criteria object below carries the photo ids as the list itself, and the object
            // is sent as the JSON body of a POST.
            string photoIdsStr = String.Join(",", photoIds);
            MelrorenApiModel.Store.NewCustomListingCriteria cc = new MelrorenApiModel.Store.NewCustomListingCriteria();
            cc.SkuId = skuId;
            cc.Price = price;
            cc.Quantity = quantity;
            cc.Title = title;
            cc.Description = description;
            cc.PhotoIds = photoIds;

            String postBody = JsonConvert.SerializeObject(cc);
            return await ApiPostRequest<MelrorenResponse<string>>("/stores/" + storeKey + "/inventory/customListing", postBody);
        }

        public async Task<MelrorenResponse<MelrorenStoreCustomListing>> FindCustomListingByPhotoGuid(string storeKey, string photoId)
        {
            return await ApiGetRequest<MelrorenResponse<MelrorenStoreCustomListing>>("/stores/" + storeKey + "/inventory/customListings/?photoId=" + photoId, forceRefresh: true);
        }

        public async Task<string[]> GetProcessingOrderIdsForStore(string storeKey)
        {
	        int[] orderStatusIds = {(int) OrderStatusType.Processing};
	        
            // The single Processing status value is joined into the query, newest orders first. A
            // failed request gives a null response, and reading .results from it then throws.
            return (await ApiGetRequest<MelrorenResponse<string>>("/stores/" + storeKey + "/orders?orderStatusIds=" + String.Join(",", orderStatusIds) + "&sort=OrderDate desc", forceRefresh: true)).results; 
        }
        
        public async Task<string[]> GetReadyToShipOrderIdsForStore(string storeKey)
        {
	        int[] orderStatusIds = {(int) OrderStatusType.ReadyToShip};
	        
            return (await ApiGetRequest<MelrorenResponse<string>>("/stores/" + storeKey + "/orders?orderStatusIds=" + String.Join(",", orderStatusIds) + "&sort=OrderDate desc", forceRefresh: true)).results; 
        }

        /// <summary>
        /// Example: pageNumber 2 with limit 10 gives offset 20. Order numbers come from one request
        /// and the full orders from a second request through GetOrdersByOrderNumbers. Only
        /// ship-to-home orders are listed.
        /// </summary>
        public async Task<IEnumerable<Order>> GetOrdersForStore(string storeKey, IEnumerable<OrderPickupStatusType> pickupStatusIds, int pageNumber = 0, int limit = 10)
        {
            int offset = pageNumber * limit;

            int[] deliveryTypeIds = { (int)DeliveryType.ShipToHome };

            var response = await ApiGetRequest<MelrorenResponse<string>>($"/stores/{storeKey}/orders?pickupStatusIds={string.Join(",", pickupStatusIds.Select(p => (int)p))}&limit={limit}&offset={offset}&sort=OrderDate desc&deliveryTypeIds={string.Join(",", deliveryTypeIds)}", forceRefresh: true);
            return await GetOrdersByOrderNumbers(storeKey, response.results);
        }

        public async Task<IEnumerable<Order>> GetOrdersByOrderNumbers(string storeKey, IEnumerable<string> orderNumbers)
        {
            // Returns an empty array without calling the API when there are no order numbers. A
            // null orderNumbers throws here.
            if (!orderNumbers.Any())
            {
                return new Order[0];
            }

            // All order numbers go into one comma-separated path segment and are fetched in a
            // single request.
            string orders = String.Join(",", orderNumbers);

            var resp = await ApiGetRequest<MelrorenResponse<Order>>("/stores/" + storeKey + "/orders/" + orders, forceRefresh: true);
            // A failed request or a null results list both give an empty array.
            return resp?.results ?? new Order[0];
        }
        
        public async Task<IEnumerable<OrderItem>> GetOrderItems(string storekey, string orderNumber, int pageNumber = 0, int limit = 10)
        {
            // offset follows the same pageNumber * limit rule as GetOrdersForStore.
            int offset = pageNumber * limit;

            var resp = await ApiGetRequest<MelrorenResponse<OrderItem>>($"/stores/{storekey}/orders/{orderNumber}/items?includeItemDetails=true&limit={limit}&offset={offset}");
            return resp?.results ?? new OrderItem[0];
        }

        public async Task<bool> ConfirmPayment(string storeKey, string orderNumber, PaypalHereOrder paypalHereOrder)
        {
            string paypalHereOrderJson = JsonConvert.SerializeObject(paypalHereOrder);
            var resp = await ApiPutRequest<MelrorenResponse<bool>>("/stores/" + storeKey + "/orders/" + orderNumber + "/payment", paypalHereOrderJson);
            // false covers both a server reply of false and a failed request, because ApiRequest
            // returns null on failure.
            return resp?.success ?? false;
        }

        public async Task<bool> UpdateOrderStatus(string storeKey, string orderNumber, OrderPickupStatusType orderPickupStatusType)
        {
            // The new status goes in the query string as its numeric value, with an empty body.
            var resp = await ApiPutRequest<MelrorenResponse<bool>>($"/stores/{storeKey}/orders/{orderNumber}/status?pickupStatusId={(int)orderPickupStatusType}", "");
            return resp?.success ?? false;
        }

        /// <summary>
        /// Register and deregister send the same JSON body and differ only in path.
        /// </summary>
        public async Task<MelrorenResponse<bool>> UserFirebaseRegister(string firebaseId, string appName)
        {
            string firebaseIdJson = JsonConvert.SerializeObject(new MelrorenApiUserFirebaseId
                {FirebaseId = firebaseId, AppName = appName});
            return await ApiPostRequest<MelrorenResponse<bool>>("/user/firebase/register", firebaseIdJson);
        }

        public async Task<MelrorenResponse<bool>> UserFirebaseDeregister(string firebaseId, string appName)
        {
            string firebaseIdJson = JsonConvert.SerializeObject(new MelrorenApiUserFirebaseId
                {FirebaseId = firebaseId, AppName = appName});
            return await ApiPostRequest<MelrorenResponse<bool>>("/user/firebase/deregister", firebaseIdJson);
        }

        public async Task<MelrorenResponse<MelrorenProductListKey>> PostInventoryProductList(IEnumerable<MelrorenProductListItem> items)
        {
            string productItemsJson = JsonConvert.SerializeObject(items);  
            // The items are sent as one JSON array, with a fixed, already percent-encoded source
            // value in the query string.
            return await ApiPostRequest<MelrorenResponse<MelrorenProductListKey>>("/inventory/productLists?source=Mobile%20App%20Scans", productItemsJson);
        }
        #endregion
        
    }
}
