using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using FalconDB;
using FalconDB.Market;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using Garsania.UI.Platform.Firebase;
using Garsania.Utils;
using SolnoLin;
using SQLite;
using Xunit;

namespace FalconTests
{
    /// <summary>
    /// The app's data as on a phone: a Personal folder (HOME) holding falcon.sqlite built from
    /// stubs/Server/catalog.sql, opened and cached the way AppLoaderPage does, with logging set up.
    /// </summary>
    public class CatalogFixture : IAsyncLifetime
    {
        public readonly List<string> Events = new List<string>();
        string home;

        /// <summary>
        /// Order matters here. HOME must be set before DB.MakePath resolves a path, and the catalog
        /// must be built before DB.Load opens it. Forms must be initialized before
        /// DependencyService gets the recording analytics. The UI caches load last because they
        /// read the opened database.
        /// </summary>
        public async Task InitializeAsync()
        {
            // SpecialFolder.Personal is $HOME/Documents here, and empty while that folder is missing.
            home = Directory.CreateTempSubdirectory("falcon-data").FullName;
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            // Walks up from the build output until a folder holds stubs/Server/catalog.sql.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "Server", "catalog.sql")))
                dir = dir.Parent;
            // sqlite3_exec runs the whole multi-statement script, and 0 is SQLITE_OK.
            using (var db = new SQLiteConnection(DB.MakePath("falcon.sqlite")))
                Assert.Equal(0, SQLitePCL.raw.sqlite3_exec(db.Handle, File.ReadAllText(Path.Combine(dir.FullName, "stubs", "Server", "catalog.sql"))));
            Logging.Init();
            Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
            // Error reports from the data layer land in Events, which the failed-price test
            // checks.
            Xamarin.Forms.DependencyService.RegisterSingleton<IAnalytics>(new RecordingAnalytics(Events));
            DB.Load();
            Assert.True(await DB.LoadUserDataAsync());
            await CategoryUI.LoadAsync();
            await ConditionUI.LoadAsync();
            await LanguageUI.LoadAsync();
            await VariantUI.LoadAsync();
            await RarityUI.LoadAsync();
            await ExtendedDataUI.LoadAsync();
            await DBMetaUI.LoadAsync();
        }

        /// <summary>
        /// The database is closed first so its file is no longer held open when the folder is
        /// deleted.
        /// </summary>
        public Task DisposeAsync()
        {
            DB.Close();
            Directory.Delete(home, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Records only event names. The dictionary overload also appends the string parameter
        /// values, joined by commas.
        /// </summary>
        class RecordingAnalytics : IAnalytics
        {
            readonly List<string> events;
            public RecordingAnalytics(List<string> events) { this.events = events; }
            public void ScreenChange(string screenName) { }
            public void StoreProperty(string userProperty, string val) { }
            public void LogEvent(string eventName) => events.Add(eventName);
            public void LogEvent(string eventName, string key, string val) => events.Add(eventName);
            public void LogEvent(string eventName, string key, int val) => events.Add(eventName);
            public void LogEvent(string eventName, Dictionary<string, string> stringParams, Dictionary<string, int> intParams) =>
                events.Add(eventName + ":" + string.Join(",", stringParams.Values));
        }
    }

    /// <summary>
    /// Every class in the "Catalog" collection shares one CatalogFixture, and xUnit runs them one
    /// at a time. Tests that swap the open database or change HOME depend on that.
    /// </summary>
    [CollectionDefinition("Catalog")]
    public class CatalogCollection : ICollectionFixture<CatalogFixture> { }

    [Collection("Catalog")]
    public class DataLayerTests
    {
        readonly CatalogFixture fixture;

        public DataLayerTests(CatalogFixture fixture) { this.fixture = fixture; }

        static IList<CategoryEntryOptions> Defaults => CategoryEntryOptionsHelper.LoadFromDefault();

        [Fact]
        public async Task CardSearchAndLoad()
        {
            Assert.Equal(20261201, DBMetaUI.LoadedMetadata.Version);
            var found = await CardInfoBuilder.LoadSearchResults("ember");
            Assert.Equal(new[] { 1001, 1007 }, found.Select(c => c.PrintingId));

            CardAsset card = await CardAssetBuilder.LoadFromPrinting(1001, Defaults);
            Assert.Equal((5001, "Ember Drake", "Dawn of Embers", "Arcane Clash"), (card.ProductConditionId, card.CardName, card.SetName, card.Category.GameName));
            Assert.Equal(("Normal", "Near Mint", "English", "Rare"), (card.Variant.Name, card.Condition.Name, card.Language.Name, card.Rarity.Name));
            Assert.Equal("https://setimages.cardvault.example/sets/doe_r.png", card.SetImage);
            Assert.Equal(new[] { "Rarity", "Card Text" }, ExtendedDataUI.GetForCategory(card.CategoryId).Select(e => e.Title));
        }

        [Fact]
        public async Task SearchPutsNamesStartingWithTheQueryFirstAndTreatsSeparatorsAsWildcards()
        {
            // Names starting with "s" come first, in this case both Sparkmouse printings. Names
            // that only contain it follow.
            var found = await CardInfoBuilder.LoadSearchResults("s");
            Assert.Equal(new[] { "Sparkmouse", "Sparkmouse", "Abyss Knight", "Frost Warden", "Leaf Sprite" }, found.Select(c => c.MelrorenName));
            Assert.Equal(new[] { "Base Grove", "Storm Valley" }, found.Take(2).Select(c => c.SetName));
            // The hyphen matches the space in "Leaf Sprite". A query of only separators gives
            // null, not an empty list.
            Assert.Equal(1006, Assert.Single(await CardInfoBuilder.LoadSearchResults("leaf-sprite")).PrintingId);
            Assert.Null(await CardInfoBuilder.LoadSearchResults("!!"));
        }

        [Fact]
        public async Task LoadPrefersTheAskedLanguageConditionAndVariantThenFallsBack()
        {
            Assert.Equal(5003, (await CardAssetBuilder.LoadFromPrinting(1001, 2, 1, 1)).ProductConditionId);
            Assert.Equal(5004, (await CardAssetBuilder.LoadFromPrinting(1001, 1, 1, 2)).ProductConditionId);
            Assert.Equal(5005, (await CardAssetBuilder.LoadFromPrinting(1002, 2, 5, 3)).ProductConditionId);
            // A printing missing from the catalog gives null rather than throwing.
            Assert.Null(await CardAssetBuilder.LoadFromPrinting(999, Defaults));
        }

        [Fact]
        public async Task SimilarPrintingsAndLookups()
        {
            var similar = await CardInfoBuilder.SimilarPrintingsFromPrintingId(1001);
            Assert.Equal(new[] { 1001, 1007 }, similar.SimilarPrintings.OrderBy(i => i));
            // Only printings the scanner can recognize (a hash) count.
            Assert.Equal(1, (await CardInfoBuilder.MelrorenNameAndSimilarCountFromId(1007)).SimilarPrintingsCount);

            Assert.Equal(new[] { "English", "Japanese" }, (await LanguageUI.GetFromProductId(1001)).Select(l => l.Name).OrderBy(n => n));
            Assert.Equal(new[] { 1, 4 }, (await VariantUI.GetFromProductId(1005)).Select(v => v.Id).OrderBy(i => i));
            Assert.Equal(new[] { 1, 3 }, await CardInfoBuilder.GetVariantsForPrintingAndLanguage(1003, 1));
            Assert.True(VariantUI.VariantShowsFoilForCategory(1));
            Assert.False(VariantUI.VariantShowsFoilForCategory(2));
            Assert.Equal("Damaged", ConditionUI.GetFromString("DMG").Name);
            Assert.Null(VariantUI.GetFromString("Holofoil", 1));

            // A saved id missing from the catalog discards the saved options for the defaults.
            var loaded = CategoryEntryOptionsHelper.LoadFromSettingsString("1,2,2,1;2,1,1,99");
            // The whole saved string is dropped, not just the entry holding 99. Category 3, which
            // the string never named, also gets 1,1,1,1.
            Assert.Equal(new[] { (1, 1, 1, 1), (2, 1, 1, 1), (3, 1, 1, 1) },
                loaded.Select(o => (o.CategoryId, o.DefaultVariantId, o.DefaultConditionId, o.DefaultLanguageId)));
        }

        [Fact]
        public async Task UserListsCreateRenameDuplicateDelete()
        {
            var list = await UserListHelper.CreateUserList("Binder");
            Assert.True(await UserListHelper.RenameUserList(list.Id.Value, "Trade Binder"));
            Assert.True(await UserListHelper.DoesListNameExist("Trade Binder"));

            var cards = CardAssetDbList.GetByUserListId(list.Id.Value);
            Assert.True(await cards.Load());
            // Each change is saved in the background; the next one waits for it to land.
            int saved = 0;
            // The two identical loads merge into one row of quantity 2 (5003). The third adds 5012
            // with quantity 1.
            foreach (var card in new[] { await CardAssetBuilder.LoadFromPrinting(1001, 2, 1, 1), await CardAssetBuilder.LoadFromPrinting(1001, 2, 1, 1), await CardAssetBuilder.LoadFromPrinting(1005, Defaults) })
            {
                cards.AddOrIncrementCard(card);
                saved++;
                // saved is the running total expected in the database: 1, then 2, then 3.
                await Until(async () => (await UserListHelper.LoadUserListCards(list.Id.Value)).Sum(c => c.Quantity) == saved);
            }

            var reloaded = CardAssetDbList.GetByUserListId(list.Id.Value);
            await reloaded.Load();
            Assert.Equal(new[] { (5003, 2), (5012, 1) }, reloaded.Select(c => (c.ProductConditionId, c.Quantity)));

            var copy = await UserListHelper.CreateUserList("Trade Binder copy");
            Assert.True(await UserListHelper.DuplicateUserListCards(list.Id.Value, copy.Id.Value));
            Assert.Equal(new[] { 5003, 5012 }, (await UserListHelper.LoadUserListCards(copy.Id.Value)).Select(c => c.ProductConditionId));

            Assert.True(await UserListHelper.DeleteUserList(list.Id.Value));
            // Deleting a list also removes its cards.
            Assert.Empty(await UserListHelper.LoadUserListCards(list.Id.Value));
            var names = (await UserListHelper.LoadListUserLists()).Select(l => l.Name).ToList();
            Assert.Contains("Trade Binder copy", names);
            Assert.DoesNotContain("Trade Binder", names);
            // The autosaved scan list is kept out of the user's lists unless asked for.
            Assert.DoesNotContain("Autosaved Scan List", names);
            Assert.Contains(UserListHelper.OLD_SCAN_LIST_ID, (await UserListHelper.LoadListUserLists(true)).Select(l => l.Id.Value));
            // A whitespace-only name gives null instead of a list.
            Assert.Null(await UserListHelper.CreateUserList("  "));
        }

        [Fact]
        public async Task RandomCardsFromACatalogWithoutConditionsIsEmpty()
        {
            // Works on a copy, so the shared falcon.sqlite keeps its ProductCondition rows for the
            // other tests.
            File.Copy(DB.MakePath("falcon.sqlite"), DB.MakePath("noconditions.sqlite"), true);
            using (var db = new SQLiteConnection(DB.MakePath("noconditions.sqlite")))
                db.Execute("delete from ProductCondition");
            DB.Close();
            DB.Load("noconditions.sqlite");
            try
            {
                var random = CardAssetBuilder.LoadRandom(2);
                // The 5 second race turns a LoadRandom that never finishes into a failure instead
                // of a hung run.
                Assert.Same(random, await Task.WhenAny(random, Task.Delay(5000)));
                Assert.Empty(await random);
            }
            finally
            {
                // Other tests share this database, so the real catalog and user data are reopened
                // even when an assertion fails.
                DB.Close();
                DB.Load();
                await DB.LoadUserDataAsync();
            }
        }

        /// <summary>
        /// Polls up to 100 times, 50 ms apart (about 5 s). The final check makes a condition that
        /// never came true fail the test.
        /// </summary>
        static async Task Until(Func<Task<bool>> done)
        {
            for (int i = 0; i < 100 && !await done(); i++)
                await Task.Delay(50);
            Assert.True(await done());
        }

        [Fact]
        public async Task ImportCsvWithOneBadRow()
        {
            var imported = await CardListImporter.ImportList(
                "Quantity,Name,Set,Printing,Condition,Language\n" +
                "2,Ember Drake,Dawn of Embers,Foil,NM,EN\n" +
                "1,No Such Card,,,,\n" +
                "3,Sparkmouse,Base Grove,Holofoil,Lightly Played,English\n", Defaults);

            Assert.Equal("CSV", imported.ImportMethod);
            Assert.Equal("Unable to find product with name 'No Such Card'", Assert.Single(imported.ErrorList).Error);
            // Sparkmouse has no lightly played holofoil: the asked condition outranks the variant.
            Assert.Equal(new[] { (5003, 2), (5014, 3) }, imported.BestGuessList.Select(c => (c.ProductConditionId, c.Quantity)));
        }

        [Fact]
        public async Task ImportCsvBySkuBeforeNames()
        {
            // The SKU column wins over Name. Row two names a real card, yet SKU 9999 makes it an
            // error, not a match by name.
            var imported = await CardListImporter.ImportList("Quantity,SKU,Name\n1,5008,Ember Drake\n1,9999,Ember Drake\n", Defaults);

            Assert.Equal(5008, Assert.Single(imported.BestGuessList).ProductConditionId);
            Assert.Contains("Unable to find SKU 9999", imported.ErrorList.Select(e => e.Error));
        }

        [Fact]
        public async Task ImportCsvRowWithoutQuantityOrProductColumn()
        {
            // An empty quantity counts as 1. A Set value alone does not identify a product.
            var imported = await CardListImporter.ImportList("Quantity,SKU,Set\n,5008,Base Grove\n2,,Base Grove\n", Defaults);

            Assert.Equal("CSV", imported.ImportMethod);
            Assert.Equal((5008, 1), Assert.Single(imported.BestGuessList.Select(c => (c.ProductConditionId, c.Quantity))));
            Assert.Equal("Unable to find product: no SKU, Product ID, Name or Simple Name", Assert.Single(imported.ErrorList).Error);
        }

        [Fact]
        public async Task ImportCardPerLineWithOneBadLine()
        {
            // Lines without a count take quantity 1, "1x" is accepted, and "[rot]" is matched
            // despite its lower case.
            var imported = await CardListImporter.ImportList(
                "4 Ember Drake [TOF] (Foil, Near Mint, English)\n" +
                "1x Leaf Sprite\n\n" +
                "Bogus Card [XYZ]\n" +
                "Titan Golem [rot] (Normal, Near Mint, Japanese)\n" +
                "TOTAL: 6 cards - $1.00\n", Defaults);

            Assert.Equal("Card-Per-Line", imported.ImportMethod);
            Assert.Equal(5, imported.Items.Count);
            var bad = Assert.Single(imported.ErrorList);
            Assert.Equal(("Bogus Card [XYZ]", "Unable to locate a product named exactly 'Bogus Card' in set 'XYZ'.  Wrong code or card name?"), (bad.SourceLine, bad.Error));
            Assert.Equal(new[] { (5017, 4), (5015, 1), (5011, 1) }, imported.BestGuessList.Select(c => (c.ProductConditionId, c.Quantity)));
        }

        [Fact]
        public async Task PriceQuotesFromTheApi()
        {
            using var api = new LocalApi();
            // SKU 5005 comes back without marketPrice, which yields NoPrice rather than an error.
            api.Answer = path => path.Contains("/pricing/sku/")
                ? "{\"success\":true,\"results\":[{\"skuId\":5001,\"marketPrice\":1.25},{\"skuId\":5005}]}"
                : path.Contains("/pricing/buy/sku/5007") ? "{\"success\":true,\"results\":[{\"skuId\":5007,\"prices\":{\"high\":0.5}}]}" : null;
            var drake = await CardAssetBuilder.LoadFromPrinting(1001, Defaults);
            var warden = await CardAssetBuilder.LoadFromPrinting(1002, Defaults);

            var quotes = await PricingProviderFactory.GetProvider(PricingProvider.ElreFenMarketSpecific).GetBatchQuote(new[] { drake, warden });
            Assert.Equal((PriceQuote.Status.OK, 1.25), (quotes[drake].PriceStatus, quotes[drake].Price));
            Assert.Equal(PriceQuote.Status.NoPrice, quotes[warden].PriceStatus);
            // Both SKUs go in one request, with the token served by LocalApi.
            Assert.Contains("GET /v1.39.0/pricing/sku/5001,5005 Bearer tok", api.Requests);

            var knight = await CardAssetBuilder.LoadFromPrinting(1003, Defaults);
            var tradeIn = await PricingProviderFactory.GetProvider(PricingProvider.ElreFenTradeInHigh).GetQuote(knight);
            Assert.Equal((PriceQuote.Status.OK, 0.5), (tradeIn.PriceStatus, tradeIn.Price));
        }

        [Fact]
        public async Task FailedPriceCallGivesAnErrorQuoteAndAnErrorReport()
        {
            using var api = new LocalApi();
            api.Answer = path => null;
            var golem = await CardAssetBuilder.LoadFromPrinting(1004, Defaults);

            var quote = await ProviderMelrorenMarketSpecific.Instance.GetQuote(golem);
            Assert.Equal(PriceQuote.Status.Error, quote.PriceStatus);
            // The first string parameter of the error report is the exception's type name.
            Assert.Contains(fixture.Events, e => e.StartsWith("error_report:SolnoLin.MelrorenApiException,"));
            // Flushing makes NLog write error.log before it is read.
            NLog.LogManager.Flush();
            Assert.Contains("Received empty API response", File.ReadAllText(DB.MakePath("error.log")));
            // Error quotes are not cached: the next quote asks again.
            await ProviderMelrorenMarketSpecific.Instance.GetQuote(golem);
            Assert.Equal(2, api.Requests.Count(r => r.Contains("/pricing/sku/5010")));
        }

        [Fact]
        public async Task ProductPagingEndsOnAnUnsuccessfulPageWithoutResults()
        {
            using var api = new LocalApi();
            // Every page answers success false. The returned empty list shows paging stopped
            // instead of asking again.
            api.Answer = path => "{\"success\":false,\"errors\":[\"No products were found.\"]}";
            var group = new MelrorenGroup { groupId = 11, category = new MelrorenCategory { categoryId = 1 } };
            Assert.Empty(await group.RefreshProducts());
        }

        [Fact]
        public async Task CatalogUpdateIsDownloadedIndexedAndMovedIntoPlace()
        {
            // Gives the indexing step the tables it indexes. Three indexes are expected
            // afterwards.
            string built = DB.MakePath("built.sqlite");
            using (var db = new SQLiteConnection(built))
            {
                db.Execute("create table CardPrinting(Id, MetaCardId, SimilarPrintingGroupId)");
                db.Execute("create table ProductCondition(Id, ProductId)");
            }
            using var host = new LocalApi();
            host.Answer = path => path == "/latest.json" ? "{\"Version\":20261202,\"MinimumAppVersion\":0}" : path == "/20261202.sqlite" ? File.ReadAllBytes(built) : null;
            // A copy left in the cache folder by an earlier download is removed.
            string cached = Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, "fresh.sqlite");
            File.WriteAllText(cached, "old");
            var progress = new List<string>();
            try
            {
                var meta = await DB.GetLatestVersionMeta(host.Url);
                Assert.True(await DB.DownloadDB(host.Url, meta.Version, "fresh.sqlite", "download.sqlite", (label, percent) => progress.Add(label + percent)));
                // The download goes to download.sqlite and is then moved to fresh.sqlite, so no
                // temporary file remains.
                Assert.False(DB.Exists("download.sqlite"));
                // A download that can't be indexed fails and leaves the live file in place.
                host.Answer = path => Encoding.UTF8.GetBytes("not a database");
                Assert.False(await DB.DownloadDB(host.Url, 20261203, "fresh.sqlite", "download.sqlite"));
            }
            finally
            {
                // Indexing resets sqlite-net's connection pool, so the app opens its database again.
                DB.Close();
                DB.Load();
                await DB.LoadUserDataAsync();
            }
            Assert.False(File.Exists(cached));
            // Download percentages depend on chunking, so they are left out. Distinct folds
            // repeated reports.
            Assert.Equal(new[] { "Starting download0", "Indexing90", "Indexing99", "Indexing100", "Complete100" }, progress.Where(p => !p.StartsWith("Downloading")).Distinct());
            using (var db = new SQLiteConnection(DB.MakePath("fresh.sqlite")))
                Assert.Equal(3, db.ExecuteScalar<int>("select count(*) from sqlite_master where type = 'index'"));
        }

        [Fact]
        public async Task CatalogDownloadThatFailsOrIsCutOffLeavesTheDatabaseInPlace()
        {
            // Not a database. The test only checks that the file is left unchanged.
            File.WriteAllText(DB.MakePath("kept.sqlite"), "the catalog in use");
            using var host = new LocalApi();
            // 100000 zero bytes. Only this version is served, so 20261299 gets an empty 500.
            host.Answer = path => path == "/20261202.sqlite" ? new byte[100000] : null;
            // A version the host lacks answers an error; a download whose connection drops midway ends early.
            Assert.False(await DB.DownloadDB(host.Url, 20261299, "kept.sqlite"));
            host.Drop = true;
            Assert.False(await DB.DownloadDB(host.Url, 20261202, "kept.sqlite"));
            Assert.Equal("the catalog in use", File.ReadAllText(DB.MakePath("kept.sqlite")));
        }

        /// <summary>
        /// An HTTP answer on 127.0.0.1 for the API: a token, then Answer(path) as JSON (null: an
        /// empty 500). The API base URL is the environment setting the app passes to MelrorenApi.
        /// </summary>
        sealed class LocalApi : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            public Func<string, object> Answer;
            /// <summary>Sends half of each answer and then drops the connection.</summary>
            public bool Drop;
            public readonly string Url;

            public LocalApi()
            {
                // Port 0 lets the system pick a free port, which is then released for HttpListener
                // to take.
                var port = new TcpListener(IPAddress.Loopback, 0);
                port.Start();
                Url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
                port.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                Task.Run(Serve);
                new MelrorenApi("public", "private", null, Url.TrimEnd('/'));
            }

            async Task Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Once Dispose closes the listener, GetContextAsync throws, and that ends the
                    // loop.
                    try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                    string path = context.Request.Url.AbsolutePath;
                    // Serve runs on a pool thread, separate from the test.
                    lock (Requests) Requests.Add($"{context.Request.HttpMethod} {path} {context.Request.Headers["Authorization"]}");
                    // The token path always answers, with an expiry an hour ahead, so the bearer
                    // token stays valid for the whole test.
                    object body = path.EndsWith("/token")
                        ? "{\"access_token\":\"tok\",\"token_type\":\"Bearer\",\".expires\":\"" + DateTime.Now.AddHours(1).ToString("o") + "\"}"
                        : Answer(path);
                    context.Response.StatusCode = body == null ? 500 : 200;
                    // Answer may return raw bytes, such as a database file, or a string.
                    byte[] bytes = body as byte[] ?? Encoding.UTF8.GetBytes((string)body ?? "");
                    if (Drop)
                    {
                        // The full length is declared but only half is written before aborting, so
                        // the client sees a response cut short.
                        context.Response.ContentLength64 = bytes.Length;
                        await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length / 2);
                        context.Response.Abort();
                        continue;
                    }
                    await context.Response.OutputStream.WriteAsync(bytes);
                    context.Response.Close();
                }
            }

            public void Dispose() => listener.Close();
        }
    }
}
