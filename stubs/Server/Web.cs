// Stands in for the web store, its sign-in pages, help and seller portal: small pages built from the
// request, the seed and the catalog, with the app's embedded-action links.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class Host
    {
        static readonly string[] OrderStatuses = { "Unknown", "Processing", "Ready to ship", "Shipped", "Delivered", "Cancelled" };

        static string E(object s) => WebUtility.HtmlEncode(s?.ToString());

        static string Money(JToken t) => t == null || t.Type == JTokenType.Null ? "no price" : "$" + ((decimal)t).ToString("0.00", CultureInfo.InvariantCulture);

        static string A(string href, string text) => $"<a href=\"{E(href)}\">{E(text)}</a>";

        static string Act(string action, string text) => A("https://app.elrefen.com/?embeddedAction=" + action, text);

        static string List(IEnumerable<string> items) => "<ul>" + string.Concat(items.Select(i => "<li>" + i + "</li>")) + "</ul>";

        static Reply Page(string title, string body, int status = 200, string cookie = null) => new Reply
        {
            Status = status, Type = "text/html; charset=utf-8", Cookie = cookie,
            Body = Encoding.UTF8.GetBytes($"<!doctype html><html><head><title>{E(title)}</title></head><body><h1>{E(title)}</h1>{body}</body></html>"),
        };

        /// <summary>The page that hands a sign-in (or, with an empty key, a sign-out) to the app.</summary>
        static string JsBridge(string authKey, string username) =>
            "<script>JSBridge.jsMessageHandler('" + new JObject { ["Authkey"] = authKey, ["Username"] = username }.ToString(Newtonsoft.Json.Formatting.None).Replace("'", "\\'") + "')</script>";

        static string LoginForm(string returnUrl, string error) =>
            (error != null ? $"<p><b>{E(error)}</b></p>" : "") +
            $"<form action=\"/login\" method=\"get\"><input type=\"hidden\" name=\"ReturnUrl\" value=\"{E(returnUrl)}\">" +
            "<p>Email <input type=\"email\" name=\"user\"></p><p>Password <input type=\"password\" name=\"password\"></p>" +
            "<p><button type=\"submit\">Sign In</button></p></form>";

        string SkuText(long skuId)
        {
            var s = FindSku(skuId);
            return s == null ? "SKU " + skuId : FindProduct(s.ProductId).Name + " (" + s.Label + ")";
        }

        string ListingLine(JToken l) => A("/listing/" + l["id"], (string)l["Title"]) + $" - {E(SkuText((long)l["SkuId"]))} - {Money(l["Price"])} x {l["Quantity"]}";

        Reply Web(Req q)
        {
            JObject user = q.AuthKeyCookie != null && authKeys.TryGetValue(q.AuthKeyCookie, out var email) ? UserOf(email) : null;
            JObject store = user?["storeKey"].Type == JTokenType.String ? StoreOf((string)user["storeKey"]) : null;
            string returnUrl = q.Query["ReturnUrl"] ?? "/";
            string p = q.Path;
            var m = Regex.Match(p, @"^/(product|listing|admin/product/manage)/(\w+)$");
            int.TryParse(m.Groups[2].Value, out int pid);

            if (p == "/login")
            {
                if (q.Query["user"] == null) return Page("Sign In", LoginForm(returnUrl, null));
                var u = UserOf(q.Query["user"]);
                if (u == null || (string)u["password"] != q.Query["password"])
                    return Page("Sign In", LoginForm(returnUrl, "Invalid email or password."));
                string key = IssueAuthKey((string)u["emailAddress"]);
                return Page("Signed In", $"<p>Welcome back, {E(u["firstName"])}.</p><p>{A(returnUrl, "Continue")}</p>" + JsBridge(key, (string)u["emailAddress"]), cookie: key);
            }
            if (p == "/home/logout")
            {
                if (q.AuthKeyCookie != null) authKeys.Remove(q.AuthKeyCookie);
                return Page("Signed Out", "<p>You are signed out.</p>" + A("/login", "Sign in again") + JsBridge("", ""), cookie: "");
            }
            if (p == "/")
                return Page("Card Store", "<form action=\"/search/all/product\" method=\"get\"><input name=\"q\"><button type=\"submit\">Search</button></form>" +
                    "<p>Cards for sale:</p>" + List(Products().Select(c => A("/product/" + c.Id, c.Name) + $" - {E(c.SetName)}, {E(c.GameName)}")) +
                    "<p>" + Act("openShopScanner", "Scan a card to find it") + " | " + Act("gotoCollectionTab", "Your collection") + " | " + Act("gotoSellTab", "Sell your cards") + " | " + Act("gotoSettings", "App settings") + "</p>");
            if (p == "/search/all/product")
                return Page("Search: " + q.Query["q"], List(Products("%" + q.Query["q"] + "%").Select(c => A("/product/" + c.Id, c.Name) + " - " + E(c.SetName))));
            if (m.Success && m.Groups[1].Value == "product" && FindProduct(pid) is Product card)
            {
                var skus = SkusOf(card.Id);
                return Page(card.Name, $"<p>{E(card.SetName)}, {E(card.GameName)}</p><p>Market prices:</p>" +
                    List(skus.Select(s => E(s.Label) + ": " + Money(seed["skuPrices"][s.Id.ToString()]?["marketPrice"]))) +
                    "<p>Listings with photos:</p>" + List(listings.Where(l => skus.Any(s => s.Id == (long)l["SkuId"])).Select(ListingLine)) +
                    "<p>" + Act("openShopScanner", "Scan another card") + "</p>");
            }
            if (m.Success && m.Groups[1].Value == "listing" && listings.FirstOrDefault(l => (string)l["id"] == m.Groups[2].Value) is JObject listing)
                return Page((string)listing["Title"], $"<p>{E(SkuText((long)listing["SkuId"]))}</p><p>{Money(listing["Price"])}, {E(listing["Quantity"])} available, " +
                    $"sold by {E(StoreOf((string)listing["storeKey"])["name"])}</p><p>{E(listing["Description"])}</p>" +
                    string.Concat(listing["PhotoIds"].Values<string>().Select(id => $"<img src=\"/uploads/{E(id)}.jpg\" alt=\"photo {E(id)}\">")));
            if (p == "/hc/en-us/requests/new")
                return Page("Submit a Request", q.Query["subject"] != null ? $"<p>Thank you. Your request \"{E(q.Query["subject"])}\" was received.</p>" :
                    "<form action=\"/hc/en-us/requests/new\" method=\"get\"><p>Subject <input name=\"subject\"></p><p>Description <textarea name=\"description\"></textarea></p>" +
                    "<p><button type=\"submit\">Submit</button></p></form>");
            if (p == "/buylist")
            {
                // The app hands cards (skus with counts) or a scanned card's printings (products) to the page's
                // script, which brings them here; the page lists what it was given with what the store pays.
                JToken Buy(long sku) => seed["buyPrices"][sku.ToString()]?["high"];
                long[] Ids(string name) => (q.Query[name] ?? "").Split(',', System.StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToArray();
                long[] skus = Ids("skus"), counts = Ids("counts"), products = Ids("products");
                string given = skus.Length > 0
                    ? "<p>Your cards:</p>" + List(skus.Select((s, i) => E(SkuText(s)) + " x " + counts[i] + ": " + (Buy(s) == null ? "not bought" : Money(Buy(s)) + " each"))) +
                        "<p>Total: " + Money(skus.Select((s, i) => counts[i] * ((decimal?)Buy(s) ?? 0)).Sum()) + "</p>"
                    : products.Length > 0
                    ? "<p>Printings found:</p>" + List(products.Select(id => FindProduct((int)id)).Where(c => c != null).Select(c => E(c.Name) + " - " + E(c.SetName) + ": " +
                        (SkusOf(c.Id).Where(s => Buy(s.Id) != null).Select(s => E(s.Label) + " " + Money(Buy(s.Id))).ToList() is var offers && offers.Count > 0 ? string.Join("; ", offers) : "not bought")))
                    : "<p>We buy these cards:</p>" + List(((JObject)seed["buyPrices"]).Properties().Select(b => E(SkuText(long.Parse(b.Name))) + ": " + Money(b.Value["high"])));
                return Page("Trade In", (user != null ? $"<p>Signed in as {E(user["emailAddress"])}.</p>" : "") + given + "<p>" + Act("openTradeInScanner", "Scan a card to trade in") + "</p>" +
                    "<script>function AddProductConditionIds(skus, counts) { window.location = '/buylist?skus=' + skus.join(',') + '&counts=' + counts.join(','); }\n" +
                    "function SearchProductIds(ids) { window.location = '/buylist?products=' + ids.join(','); }</script>");
            }

            bool seller = p.StartsWith("/admin/");
            bool account = p.StartsWith("/myaccount/");
            if ((seller || account) && user == null)
                return Page("Sign In", "<p>Sign in to see this page.</p>" + LoginForm(p, null));
            if (p == "/myaccount/buylist/")
                return Page("My Account", $"<p>{E(user["firstName"])} {E(user["lastName"])} ({E(user["emailAddress"])})</p><p>Store credit: {Money(user["storeCreditBalance"])}</p>" +
                    $"<p>{A("/myaccount/storecredit", "Store credit")} | {A("/buylist", "Trade in cards")} | {Act("gotoYouTab", "Back to the app")}</p>");
            if (p == "/myaccount/storecredit")
                return Page("Store Credit", $"<p>Your store credit balance is {Money(user["storeCreditBalance"])}.</p>");
            if (seller && store == null)
                return Page("Seller Portal", "<p>You have no store yet.</p>" + Act("gotoSellTab", "Start selling"));
            string storeKey = (string)store?["storeKey"];
            if (p == "/admin/")
            {
                var info = StoreInfo(storeKey);
                return Page("Seller Portal: " + info["name"], $"<p>{E(info["level"])} seller, {E(info["status"])}</p>" +
                    $"<p>Inventory value {Money(info["inventoryValueCurrent"])} of {Money(info["inventoryValueLimit"])}, {E(info["productCountCurrent"])} products, price limit {Money(info["productPriceMax"])}</p>" +
                    $"<p>{A("/admin/orders/orderlist", "Orders")} | {A("/admin/product/catalog", "Inventory")}</p>");
            }
            if (p == "/admin/orders/orderlist")
                return Page("Orders", List(seed["orders"].Where(o => (string)o["storeKey"] == storeKey).OrderByDescending(o => (System.DateTime)o["orderedOn"])
                    .Select(o => $"{E(o["orderNumber"])} - {OrderStatuses[(int)o["orderStatusTypeId"]]} - {(System.DateTime)o["orderedOn"]:yyyy-MM-dd}")));
            var stock = store?["inventory"].Select(i => ((long)i["skuId"], E(SkuText((long)i["skuId"])) + $" - {Money(i["price"])} x {E(i["quantity"])}"))
                .Concat(listings.Where(l => (string)l["storeKey"] == storeKey).Select(l => ((long)l["SkuId"], ListingLine(l))));
            if (p == "/admin/product/catalog")
                return Page("Inventory", List(stock.Select(s => s.Item2)));
            if (m.Success && m.Groups[1].Value == "admin/product/manage" && FindProduct(pid) is Product managed)
                return Page("Manage: " + managed.Name, List(stock.Where(s => FindSku(s.Item1)?.ProductId == pid).Select(s => s.Item2)));
            return Page("Page Not Found", $"<p>There is no page at {E(p)}.</p>{A("/", "Go to the store")}", 404);
        }
    }
}
