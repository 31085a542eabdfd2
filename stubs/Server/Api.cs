// Stands in for the Melroren API: the endpoints src/SolnoLin/MelrorenApi.cs calls, with the JSON
// shapes it parses, answered from seed.json, the catalog and what clients sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class Host
    {
        class Token
        {
            public string Email, AuthKey;
            public DateTime Expires;
        }

        const int TokenSeconds = 86400;
        readonly Dictionary<string, string> authKeys = new Dictionary<string, string>();
        readonly Dictionary<string, Token> tokens = new Dictionary<string, Token>();
        readonly Dictionary<string, byte[]> uploads = new Dictionary<string, byte[]>();
        readonly List<JObject> listings = new List<JObject>();
        readonly Dictionary<string, JToken> productLists = new Dictionary<string, JToken>();
        readonly List<JToken> firebaseIds = new List<JToken>();

        static string NewKey() => Guid.NewGuid().ToString("N");

        string StatePath => Path.Combine(dataDir, "state.json");
        string UploadPath(string key) => Path.Combine(dataDir, "uploads", key);
        string savedState;

        /// <summary>What the server issued and clients sent, with the catalog version it serves, as kept in state.json.</summary>
        JObject State() => JObject.FromObject(new { version, authKeys, tokens, uploads = uploads.Keys, listings, productLists, firebaseIds });

        /// <summary>Takes back the state of an earlier start on this folder (uploaded photos from their files); answers its catalog version, 0 if none.</summary>
        int LoadState()
        {
            if (!File.Exists(StatePath)) return 0;
            var s = JObject.Parse(savedState = File.ReadAllText(StatePath));
            var json = JsonSerializer.CreateDefault();
            json.Populate(s["authKeys"].CreateReader(), authKeys);
            json.Populate(s["tokens"].CreateReader(), tokens);
            json.Populate(s["listings"].CreateReader(), listings);
            json.Populate(s["productLists"].CreateReader(), productLists);
            json.Populate(s["firebaseIds"].CreateReader(), firebaseIds);
            foreach (string key in s["uploads"])
                uploads[key] = File.Exists(UploadPath(key)) ? File.ReadAllBytes(UploadPath(key)) : null;
            return (int)s["version"];
        }

        /// <summary>Writes state.json when the state changed.</summary>
        void SaveState()
        {
            string text = State().ToString();
            if (text != savedState) File.WriteAllText(StatePath, savedState = text);
        }

        static Reply Wrap(IEnumerable<JToken> results, int status = 200, params string[] errors)
        {
            var r = new JArray(results ?? new JToken[0]);
            return Json(new JObject { ["success"] = errors.Length == 0, ["errors"] = new JArray(errors), ["results"] = r, ["totalItems"] = r.Count }, status);
        }

        static Reply Refuse(int status, string error) => Wrap(null, status, error);

        /// <summary>A new auth key for a seed user, as the login page and /stores/authkey give out.</summary>
        string IssueAuthKey(string email)
        {
            string key = NewKey();
            authKeys[key] = email;
            return key;
        }

        JObject UserOf(string email) => seed["users"].Children<JObject>().FirstOrDefault(u => (string)u["emailAddress"] == email);

        JObject StoreOf(string storeKey) => seed["stores"].Children<JObject>().FirstOrDefault(s => (string)s["storeKey"] == storeKey);

        static IEnumerable<int> Ids(string list) => list.Split(',').Select(s => int.TryParse(s, out int i) ? i : -1).Where(i => i > 0);

        Reply Api(Req q, string p)
        {
            if (p == "/token" && q.Method == "POST") return IssueToken(q);
            var auth = (q.Headers["Authorization"] ?? "").Split(' ');
            if (auth.Length != 2 || !tokens.TryGetValue(auth[1], out var tok) || tok.Expires < DateTime.Now)
                return Refuse(401, "Authorization has been denied for this request.");
            // A user's token lasts as long as the auth key it was given for.
            JObject user = tok.AuthKey != null && authKeys.ContainsKey(tok.AuthKey) ? UserOf(tok.Email) : null;
            Match m = null;
            bool Is(string method, string pattern)
            {
                m = Regex.Match(p, "^" + pattern + "$");
                return q.Method == method && m.Success;
            }
            string G(int i) => m.Groups[i].Value;

            if (Is("GET", "/pricing/sku/([^/]+)"))
                return Wrap(Ids(G(1)).Where(id => seed["skuPrices"][id.ToString()] != null)
                    .Select(id => With(seed["skuPrices"][id.ToString()], "skuId", id)));
            if (Is("GET", "/pricing/product/([^/]+)"))
            {
                var ids = Ids(G(1)).ToList();
                return Wrap(seed["productPrices"].Where(pp => ids.Contains((int)pp["productId"])));
            }
            if (Is("GET", "/pricing/buy/sku/([^/]+)"))
                return Wrap(Ids(G(1)).Where(id => seed["buyPrices"][id.ToString()] != null)
                    .Select(id => new JObject { ["skuId"] = id, ["prices"] = seed["buyPrices"][id.ToString()] }));
            if (Is("GET", @"/catalog/products/(\d+)/productsalsopurchased"))
                return Wrap(AlsoPurchased(int.Parse(G(1))));
            if (Is("GET", "/catalog/products/([^/]+)"))
                return Wrap(Ids(G(1)).Select(id => ProductJson(id, q.Query["getExtendedFields"] == "True", q.Query["includeSkus"] == "True")).Where(o => o != null));
            if (p == "/user/me" || p.StartsWith("/stores/") || p.StartsWith("/user/") || p.StartsWith("/inventory/"))
            {
                if (user == null) return Refuse(401, "This request needs a signed-in user.");
                if (Is("GET", "/user/me"))
                {
                    var me = With(user, "isStoreOwner", user["storeKey"].Type == JTokenType.String);
                    me.Remove("password");
                    return Wrap(new[] { me });
                }
                if (Is("GET", "/stores/authkey")) return Wrap(new JToken[] { IssueAuthKey(tok.Email) });
                if (Is("GET", "/stores/self"))
                    return user["storeKey"].Type == JTokenType.String ? Wrap(new[] { StoreInfo((string)user["storeKey"]) }) : Refuse(404, "This user has no store.");
                if (Is("POST", "/user/firebase/register"))
                {
                    firebaseIds.Add(With(JObject.Parse(q.Text), "user", tok.Email));
                    return Wrap(new JToken[] { true });
                }
                if (Is("POST", "/inventory/productLists"))
                {
                    string key = NewKey();
                    productLists[key] = JArray.Parse(q.Text);
                    return Wrap(new[] { new JObject { ["productListKey"] = key } });
                }
                if (Is("GET", "/stores/([^/]+)"))
                    return StoreOf(G(1)) != null ? Wrap(new[] { StoreInfo(G(1)) }) : Refuse(404, "No such store.");
                var own = Regex.Match(p, "^/stores/([^/]+)/");
                if (own.Success && (string)user["storeKey"] != own.Groups[1].Value) return Refuse(403, "This is not your store.");
                if (Is("GET", "/stores/([^/]+)/presignedobjects"))
                {
                    int count = int.TryParse(q.Query["count"], out int n) ? n : 1;
                    return Wrap(Enumerable.Range(0, count).Select(i =>
                    {
                        string key = NewKey() + ".jpg";
                        uploads[key] = null;
                        return new JObject { ["Url"] = BaseUrl + "/uploads/" + key, ["Key"] = key };
                    }));
                }
                if (Is("POST", "/stores/([^/]+)/inventory/customListing")) return CreateListing(G(1), JObject.Parse(q.Text));
                if (Is("GET", "/stores/([^/]+)/inventory/customListings"))
                    return Wrap(listings.Where(l => (string)l["storeKey"] == G(1) && l["PhotoIds"].Values<string>().Contains(q.Query["photoId"]))
                        .Select(l => new JObject { ["CustomListingId"] = l["id"], ["Url"] = BaseUrl + "/listing/" + l["id"] }));
                if (Is("GET", "/stores/([^/]+)/orders"))
                {
                    var statuses = Ids(q.Query["orderStatusIds"] ?? "").ToList();
                    return Wrap(seed["orders"].Where(o => (string)o["storeKey"] == G(1) && (statuses.Count == 0 || statuses.Contains((int)o["orderStatusTypeId"])))
                        .OrderByDescending(o => (DateTime)o["orderedOn"]).Select(o => o["orderNumber"]));
                }
            }
            return Refuse(404, "No such endpoint: " + q.Method + " " + p);
        }

        static JObject With(JToken o, string name, JToken value)
        {
            var c = (JObject)o.DeepClone();
            c[name] = value;
            return c;
        }

        Reply IssueToken(Req q)
        {
            var form = HttpUtility.ParseQueryString(q.Text);
            bool known = seed["clients"].Any(c => (string)c["id"] == form["client_id"] && (string)c["secret"] == form["client_secret"]);
            if (form["grant_type"] != "client_credentials" || !known)
                return Json(new JObject { ["error"] = "invalid_client" }, 400);
            // A key that is unknown or signed out gives a token without a user.
            string key = q.Headers["X-Melroren-Access-Token"];
            string email = key != null && authKeys.TryGetValue(key, out var e) ? e : null;
            var tok = new Token { Email = email, AuthKey = email != null ? key : null, Expires = DateTime.Now.AddSeconds(TokenSeconds) };
            string access = NewKey();
            tokens[access] = tok;
            return Json(new JObject
            {
                ["access_token"] = access, ["token_type"] = "bearer", ["expires_in"] = TokenSeconds, ["userName"] = email ?? form["client_id"],
                [".issued"] = tok.Expires.AddSeconds(-TokenSeconds), [".expires"] = tok.Expires,
            });
        }

        JObject ProductJson(int id, bool extended, bool skus)
        {
            var p = FindProduct(id);
            if (p == null) return null;
            return new JObject
            {
                ["productId"] = p.Id, ["name"] = p.Name, ["cleanName"] = p.Name, ["categoryId"] = p.CategoryId, ["groupId"] = p.SetId,
                ["url"] = BaseUrl + "/product/" + p.Id,
                ["skus"] = skus ? new JArray(SkusOf(id).Select(s => new JObject
                    { ["skuId"] = s.Id, ["productId"] = s.ProductId, ["languageId"] = s.Language, ["printingId"] = s.Variant, ["conditionId"] = s.Condition })) : new JArray(),
                ["extendedData"] = extended ? seed["extendedData"][id.ToString()] ?? new JArray() : new JArray(),
            };
        }

        IEnumerable<JToken> AlsoPurchased(int id)
        {
            var p = FindProduct(id);
            foreach (var a in seed["alsoPurchased"][id.ToString()] ?? new JArray())
            {
                var other = FindProduct((int)a["productId"]);
                if (p == null || other == null) continue;
                var lows = SkusOf(other.Id).Select(s => (double?)seed["skuPrices"][s.Id.ToString()]?["lowPrice"]).Where(v => v != null);
                yield return new JObject
                {
                    ["cardId"] = id, ["setName"] = p.SetName, ["cleanSetName"] = p.SetName, ["productName"] = p.Name,
                    ["purchasedProductName"] = other.Name, ["purchasedProductCleanName"] = other.Name, ["purchasedCount"] = a["count"],
                    ["lowestPrice"] = lows.Any() ? lows.Min() : 0, ["purchasedStoreProductId"] = other.Id,
                };
            }
        }

        JObject StoreInfo(string storeKey)
        {
            var s = (JObject)StoreOf(storeKey).DeepClone();
            var stock = s["inventory"].Select(i => ((decimal)i["price"], (int)i["quantity"]))
                .Concat(listings.Where(l => (string)l["storeKey"] == storeKey).Select(l => ((decimal)l["Price"], (int)l["Quantity"]))).ToList();
            s.Remove("inventory");
            s["inventoryValueCurrent"] = stock.Sum(x => x.Item1 * x.Item2);
            s["productCountCurrent"] = stock.Count;
            return s;
        }

        Reply CreateListing(string storeKey, JObject c)
        {
            decimal max = (decimal)StoreOf(storeKey)["productPriceMax"];
            if (max > 0 && (decimal)c["Price"] > max) return Refuse(400, $"The price is over this store's limit of {max}.");
            var missing = c["PhotoIds"].Values<string>().FirstOrDefault(id => !uploads.TryGetValue(id + ".jpg", out var b) || b == null);
            if (missing != null) return Refuse(400, "No photo was uploaded as " + missing + ".");
            string id = NewKey();
            c["id"] = id;
            c["storeKey"] = storeKey;
            listings.Add(c);
            return Wrap(new JToken[] { id });
        }

        /// <summary>The photo PUT to a URL from presignedobjects, and its GET for the pages.</summary>
        Reply Upload(Req q, string key)
        {
            if (!uploads.TryGetValue(key, out var bytes)) return Text(404, "No such upload URL");
            if (q.Method == "PUT")
            {
                uploads[key] = q.Body;
                Directory.CreateDirectory(Path.GetDirectoryName(UploadPath(key)));
                File.WriteAllBytes(UploadPath(key), q.Body);
                return Text(200, "");
            }
            return bytes == null ? Text(404, "Nothing uploaded yet") : new Reply { Type = "image/jpeg", Body = bytes };
        }
    }
}
