/*
 * Builds CardAsset objects by querying the shared DB.SQLdb connection, and every method returns
 * null when that connection is not open. Queries are assembled from shared SQL fragments: the
 * column list and joins select one row per product condition, and the LCV order clause ranks rows
 * matching a requested language, condition and variant first, so FirstOrDefault picks the closest
 * match. The overload taking printing and entry options resolves per-category defaults, then
 * delegates to the explicit overload. The list, similar-card and random loaders reuse the same
 * fragments with different where clauses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using FalconDB;
using Newtonsoft.Json;
using Garsania.Utils;
using System.Linq;
using NLog;
using SQLite;

namespace FalconDB.ViewModel.Factory
{
    //A sort of quasi-constructor for CardAsset, which loads various complete cards from the loaded DB
    public static class CardAssetBuilder
    {
        static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each fragment ends in a space and the column list ends without a comma, so the pieces
        /// can be concatenated directly or, as in LoadSimilarCards, extended with more columns
        /// before the from clause.
        /// </summary>
        public static string CARD_ASSET_SELECT_ROWS = 
            @"select
                ProductCondition.Id as ProductConditionId,
                CardPrinting.Id as PrintingId,
                CardPrinting.MetaCardId as MetaCardId,
                CardPrinting.CollectorNumber as CollectorNumber,
                CardPrinting.MultiverseId as MultiverseId,
                CardPrinting.SetId as SetId,
                CardSet.CategoryId as CategoryId,
                CardSet.Name as SetName,
                CardSet.Code as SetCode,
                CardSet.Symbol as SetSymbol,
                MetaCard.Name as CardName,
                CardPrinting.MelrorenName as MelrorenName,
                CardPrinting.SimilarPrintingGroupId as SimilarPrintingGroupId,
                CardPrinting.Rarity as RarityId,
                ProductCondition.Language as LanguageId,
                ProductCondition.Condition as ConditionId,
                ProductCondition.Variant as VariantId "
            ;

        public static string CARD_ASSET_SELECT_TABLES =
            @"from CardPrinting
                inner join CardSet on CardPrinting.SetId = CardSet.Id
                inner join MetaCard on CardPrinting.MetaCardId = MetaCard.Id
                inner join ProductCondition on CardPrinting.Id = ProductCondition.ProductId "
            ;

        /// <summary>
        /// Static field initializers run in textual order, so this must stay below the two
        /// fragments; placed above them, it would concatenate null values and become an empty
        /// string. It is computed once, so a later reassignment of the public fragments does not
        /// change it.
        /// </summary>
        private static string CARD_ASSET_SELECT =
            CARD_ASSET_SELECT_ROWS + CARD_ASSET_SELECT_TABLES
        ;

        //used to order the results of a card lookup, so that user language, condition, and variant will default 
        //to showing up first
        private static string CARD_ASSET_ORDER_LCV =
            @" order by
                (
                    case
                        when (ProductCondition.Language = ?) then 0
                        else 1
                    end
                ),
                ProductCondition.Language,
                (
                    case
                        when (ProductCondition.Condition = ?) then 0
                        else 1
                    end
                ),
                ProductCondition.Condition,
                (
                    case
                        when (ProductCondition.Variant = ?) then 0
                        else 1
                    end
                ),
                ProductCondition.Variant "
        ;

        /// <summary>
        /// Returns null when the database is not open, the quantity is zero or negative, or no row
        /// has the id. Otherwise it returns the single matching row with Quantity set to the
        /// requested amount.
        /// </summary>
        public static async Task<CardAsset> LoadFromProductCondition(int productConditionId, int quantity)
        {
            if (DB.SQLdb == null || quantity <= 0)
            {
                return null;
            }

            string statement = CARD_ASSET_SELECT +
                @"where ProductCondition.Id = ?"
            ;

            CardAsset loadedCard = (await DB.SQLdb.QueryAsync<CardAsset>(statement, productConditionId)).FirstOrDefault();
            if (loadedCard != null)
            {
                loadedCard.Quantity = quantity;
            }

            return loadedCard;
        }

        //Load the card with the requested conditions from the DB, or return null if they couldn't be found.
        //Fills in the common defaults for missing values.
        public static async Task<CardAsset> LoadFromPrinting(int printingId, IList<CategoryEntryOptions> defaultEntryOptions)
        {
            if (DB.SQLdb == null)
            {
                return null;
            }

            string statement =
                @"select
                CardPrinting.Id as PrintingId,
                CardPrinting.SetId as SetId,
                CardSet.CategoryId as CategoryId
                from CardPrinting
                inner join CardSet on CardPrinting.SetId = CardSet.Id
                where CardPrinting.Id = ?"
            ;

            // This narrow query only needs the category of the printing, which selects the entry
            // options. A missing printing leaves loadedCard null.
            CardAsset partialCard = (await DB.SQLdb.QueryAsync<CardAsset>(statement, printingId)).FirstOrDefault();
            CardAsset loadedCard = null;
            if (partialCard != null)
            {
                //Get the variants, condition, and language for this category
                CategoryEntryOptions defaultEntry = defaultEntryOptions
                    .FirstOrDefault(entry => entry.CategoryId == partialCard.CategoryId);

                //If these options were undefined, try again from the defaults
                if (defaultEntry == null)
                {
                    var errorDetails = new Dictionary<string, string> {
                                { "printingId", printingId.ToString() },
                                { "partialCard.CategoryId", partialCard.CategoryId.ToString() },
                            };

                    // Reports accumulate in one dictionary. The caller's options go under
                    // defaultEntryOptions0, defaultEntryOptions1 and so on. If the fallback also
                    // fails, the built-in defaults follow under defaultEntryOptionsDefaults0
                    // onward, each serialized to JSON.
                    IList<CategoryEntryOptions> defaultsForReport = defaultEntryOptions;
                    int ndx = 0;
                    foreach (CategoryEntryOptions entry in defaultsForReport)
                    {
                        errorDetails.Add($"defaultEntryOptions{ndx++}", JsonConvert.SerializeObject(entry));
                    }

                    Logging.ReportError(Log, "When attempting to LoadFromPrinting(), was unable to find default entry options for partial card category ID within collection.", errorDetails);

                    //Retry from the defaults
                    defaultsForReport = CategoryEntryOptionsHelper.LoadFromDefault();
                    defaultEntry = defaultsForReport.FirstOrDefault(entry => entry.CategoryId == partialCard.CategoryId);
                    if (defaultEntry == null)
                    {
                        ndx = 0;
                        foreach (CategoryEntryOptions entry in defaultsForReport)
                        {
                            errorDetails.Add($"defaultEntryOptionsDefaults{ndx++}", JsonConvert.SerializeObject(entry));
                        }

                        Logging.ReportError(Log, "Even after loading entry options from defaults, we were still untable to find appropriate entry options for this category", errorDetails);
                    }
                }

                //Only do the lookup if the options were defined
                if (defaultEntry != null)
                {
                    loadedCard =
                        await LoadFromPrinting(printingId, defaultEntry.DefaultVariantId, defaultEntry.DefaultConditionId, defaultEntry.DefaultLanguageId);
                }
            }

            return loadedCard;
        }

        public static async Task<CardAsset> LoadFromPrinting(int printingId, int variantId, int conditionId, int languageId)
        {
            if (DB.SQLdb == null)
            {
                return null;
            }

            string statement = CARD_ASSET_SELECT +
                @"where CardPrinting.Id = ?"
                + CARD_ASSET_ORDER_LCV
            ;

            // Arguments follow the placeholder order: the printing id for the where clause, then
            // language, condition and variant for the three case expressions in
            // CARD_ASSET_ORDER_LCV. For a request of language 2, rows with languages 1, 2 and 3
            // sort as 2, 1, 3, so the first row is the closest match. A printing with no exact
            // match still returns its row with the lowest language, then condition, then variant.
            return (await DB.SQLdb.QueryAsync<CardAsset>(statement, printingId, languageId, conditionId, variantId)).FirstOrDefault();
        }

        /// <summary>
        /// Returns null, not an empty list, for a null or empty id list, and also null when the
        /// database is not open.
        /// </summary>
        public static async Task<List<CardAsset>> LoadListFromPrinting(IList<int> printingIds, int variantId, int conditionId, int languageId)
        {
            if (DB.SQLdb == null || printingIds == null || printingIds.Count == 0)
            {
                return null;
            }

            //Because the card select includes INNER JOIN stmts, this will actually load all conditions for all printing IDs.. smaller
            //query than doing one query per condition, but still sorted appropriately
            string statement = CARD_ASSET_SELECT +
                @"where CardPrinting.Id in ("
                + String.Join(",", printingIds)
                + ")"
                + CARD_ASSET_ORDER_LCV
            ;

            // The ids are joined into the SQL text, so [5, 9] gives in (5,9), and only the three
            // ordering values are bound as parameters, in language, condition, variant order.
            List<CardAsset> allPrintingsLoaded = await DB.SQLdb.QueryAsync<CardAsset>(statement, languageId, conditionId, variantId);

            // Holds one card per requested id, in the caller's order, taking the first and so
            // best-ranked row for that printing. Ids with no row are skipped, and an id given
            // twice yields the same object twice.
            List<CardAsset> listByCondition = new List<CardAsset>(printingIds.Count);
            foreach (int id in printingIds)
            {
                CardAsset loadedCard = allPrintingsLoaded.FirstOrDefault(entry => entry.PrintingId == id);
                if (loadedCard != null)
                {
                    listByCondition.Add(loadedCard);
                }
            }

            return listByCondition;
        }

        /// <summary>
        /// Returns one row per printing that shares the source card's meta card, sorted by set
        /// name. When that gives more than 50 printings, the result is replaced by the printings in
        /// the source card's similarity group.
        /// </summary>
        public static async Task<List<CardAsset>> LoadSimilarCards(CardAsset sourceCard)
        {
            if (DB.SQLdb == null)
            {
                return null;
            }

            var timeSpent = new Stopwatch();
            timeSpent.Start();

            //Do a query to find similarities from the meta card ID
            string query = CARD_ASSET_SELECT_ROWS +
                @", min(
                (
                    case
                        when (ProductCondition.Language = ?) then 0
                        else 20000
                    end
                )  +
                (
                    case
                        when (ProductCondition.Condition = ?) then 0
                        else 800
                    end
                ) +
                (
                    case
                        when (ProductCondition.Variant = ?) then 0
                        else 90
                    end
                ) +
                (ProductCondition.Language * 1000)
                +
                (ProductCondition.Condition * 100)
                +
                (ProductCondition.Variant)) as TotalScore "
                + CARD_ASSET_SELECT_TABLES +
                @"
                where {0} = ?
                group by PrintingId
                order by SetName asc"
                ;

            // Each condition row gets a score: 20000 if its language differs from the source, 800
            // if its condition differs and 90 if its variant differs, plus language times 1000,
            // condition times 100 and variant. Grouping by printing with min() makes SQLite take
            // the other columns from the lowest-scoring row. For a source with language 1,
            // condition 2 and variant 0, a matching row scores 1000 + 200 = 1200, while condition
            // 3 scores 800 + 1000 + 300 = 2100, so the exact condition is kept.
            string metaCardLookup = String.Format(query, "CardPrinting.MetaCardId");
            List<CardAsset> similarCards =
                await DB.SQLdb.QueryAsync<CardAsset>(metaCardLookup, 
                    sourceCard.LanguageId, sourceCard.ConditionId, sourceCard.VariantId, 
                    sourceCard.MetaCardId);

            timeSpent.Stop();
            Log.Debug("Meta card lookup in {0}ms.  ({1} printings)", (int)timeSpent.Elapsed.TotalMilliseconds, similarCards.Count);

            if (similarCards.Count > 50)
            {
                Log.Debug("Meta card lookup returned too many results! Looking up similar cards...");

                // Stopwatch.Start resumes without resetting, so the time logged after this query
                // includes the first lookup too.
                timeSpent.Start();

                //Otherwise, do a query to find similarities from the similarity group ID
                string similarCardLookup = String.Format(query, "CardPrinting.SimilarPrintingGroupId");
                similarCards =
                    await DB.SQLdb.QueryAsync<CardAsset>(similarCardLookup,
                        sourceCard.LanguageId, sourceCard.ConditionId, sourceCard.VariantId,
                        sourceCard.SimilarPrintingGroupId);

                timeSpent.Stop();
                Log.Debug("Similar card lookup in {0}ms.  ({1} printings)", (int)timeSpent.Elapsed.TotalMilliseconds, similarCards.Count);
            }


            return similarCards;
        }

        //Load count random cards.  There's no guarantee that there aren't repeats.
        public static async Task<List<CardAsset>> LoadRandom(int count)
        {
            if (DB.SQLdb == null)
            {
                return null;
            }

            //load all the random IDs we need
            Random seedRand = new Random();
            // Math.Max keeps a negative count from throwing on list capacity. A count of zero or
            // less returns an empty list.
            List<CardAsset> randomList = new List<CardAsset>(Math.Max(count, 0));

            // The bound is the largest RowId plus one because Random.Next excludes its upper
            // bound. With a largest RowId of 500, draws range from 0 to 500.
            int maxRowId = await DB.SQLdb.ExecuteScalarAsync<int>("select max(RowId) from ProductCondition") + 1;

            // With no card in the joined tables no draw can succeed, so the list stays empty.
            if ((await DB.SQLdb.QueryAsync<CardAsset>(CARD_ASSET_SELECT + "limit 1")).Count == 0)
            {
                return randomList;
            }

            //Because some rows may not exist, don't block on getting count... instead continue the query loop until we have the requested number of values
            while (randomList.Count < count)
            {
                string statement = CARD_ASSET_SELECT +
                    @"where ProductCondition.RowId = ?"
                ;

                // A drawn RowId may have no row, or a row that fails the joins. Such draws return
                // nothing, and the loop simply draws again.
                CardAsset nextCard = (await DB.SQLdb.QueryAsync<CardAsset>(statement, seedRand.Next(0, maxRowId))).FirstOrDefault();
                if (nextCard != null)
                {
                    randomList.Add(nextCard);
                }
            }

            return randomList;
        }
    }
}
