/*
 * Runs read-only SQL against the local card database in DB.SQLdb to answer questions about a
 * printing: its name and category, how many or which printings share its similar-printing group,
 * which languages and variants it is stocked in, and a name search. Inputs are bound as ?
 * parameters. Columns are mapped by alias onto small row classes whose property names match those
 * aliases. Every method returns null when DB.SQLdb is null, so callers must tell that offline case
 * apart from an empty result.
 */
using NLog;
using Garsania.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace FalconDB.ViewModel.Factory
{
    public static class CardInfoBuilder
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Row shape for the count query; each property name must equal a select alias for the
        /// mapper to fill it.
        /// </summary>
        public class CardMelrorenNameAndSimilarCount
        {
            public string MelrorenName { get; set; }

            public int CategoryId { get; set; }

            public int SimilarPrintingsCount { get; set; }
        }

        /// <summary>
        /// The query aggregates without group by, so SQLite yields one row even when nothing
        /// matches, with a count of 0 and a null name. FirstOrDefault therefore picks that single
        /// row.
        /// </summary>
        public static async Task<CardMelrorenNameAndSimilarCount> MelrorenNameAndSimilarCountFromId(int printingId)
        {
            if (DB.SQLdb == null)
            {
                return null;
            }

            // Counts every printing in the same similar-printing group that passes the PI63/PO63
            // filter, the printing itself included; MelrorenName and CategoryId come from one of those
            // rows.
            string stmtCard = "select\n" +
                "B.MelrorenName as MelrorenName,\n" +
                "CardSet.CategoryId as CategoryId,\n" +
                "count(B.SimilarPrintingGroupId) as SimilarPrintingsCount\n" +
                "from CardPrinting A\n" +
                "left outer join CardPrinting B\n" +
                "on A.SimilarPrintingGroupId = B.SimilarPrintingGroupId\n" +
                "inner join CardSet on B.SetId = CardSet.Id\n" +
                "where A.Id = ? and\n" +
                "(B.PI63 != 0 or B.PO63 != 0)";

            IList<CardMelrorenNameAndSimilarCount> rows = await DB.SQLdb.QueryAsync<CardMelrorenNameAndSimilarCount>(stmtCard, printingId);
            return rows.FirstOrDefault();
        }

        /// <summary>
        /// Private row shape for the group listing, holding one row per printing in the group.
        /// </summary>
        private class CardJustMelrorenNamePrintingId
        {
            public string MelrorenName { get; set; }

            public int CategoryId { get; set; }

            public int PrintingId { get; set; }
        }

        public class CardMelrorenNameAndSimilarIds
        {
            public string MelrorenName { get; set; }

            public int CategoryId { get; set; }

            public List<int> SimilarPrintings { get; set; }
        }

        /// <summary>
        /// Lists every printing in the given printing's similar-printing group, the printing itself
        /// included. Unlike the count query it applies no PI63/PO63 filter, so the list can be
        /// longer than SimilarPrintingsCount. Name and category are copied from the first returned
        /// row.
        /// </summary>
        public static async Task<CardMelrorenNameAndSimilarIds> SimilarPrintingsFromPrintingId(int printingId)
        {
            if (DB.SQLdb == null)
            {
                return null;
            }
            
            string stmtCard = "select\n" +
                "B.Id as PrintingId,\n" +
                "B.MelrorenName as MelrorenName,\n" +
                "CardSet.CategoryId as CategoryId\n" +
                "from CardPrinting A\n" +
                "left outer join CardPrinting B\n" +
                "on A.SimilarPrintingGroupId = B.SimilarPrintingGroupId\n" +
                "inner join CardSet on B.SetId = CardSet.Id\n" +
                "where A.Id = ?";

            List<CardJustMelrorenNamePrintingId> rows = await DB.SQLdb.QueryAsync<CardJustMelrorenNamePrintingId>(stmtCard, printingId);
            var retVal = new CardMelrorenNameAndSimilarIds();
            // An unknown id gives an object with an empty list and a null name, not null, so null
            // still means only the offline case.
            retVal.SimilarPrintings = new List<int>();
            if (rows != null && rows.Count > 0)
            {
                retVal.MelrorenName = rows[0].MelrorenName;
                retVal.CategoryId = rows[0].CategoryId;
                foreach (var item in rows)
                {
                    retVal.SimilarPrintings.Add(item.PrintingId);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Single-column row for queries that return a list of integers, each aliased to Id.
        /// </summary>
        private class GenericIds
        {
            public int Id { get; set; }
        }

        /// <summary>
        /// Returns the distinct language ids with stock rows in ProductCondition, matching
        /// ProductId against the printing id. The list is empty when there are none.
        /// </summary>
        public static async Task<List<int>> GetLanguagesForPrinting(int printingId)
        {
            if (DB.SQLdb == null)
            {
                return null;
            }

            string stmtLang = "select distinct\n" +
                "ProductCondition.Language as Id\n" +
                "from ProductCondition\n" +
                "where ProductCondition.ProductId = ?";

            List<GenericIds> rows = await DB.SQLdb.QueryAsync<GenericIds>(stmtLang, printingId);
            var retVal = new List<int>();
            if (rows != null && rows.Count > 0)
            {
                foreach (var item in rows)
                {
                    retVal.Add(item.Id);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same lookup as GetLanguagesForPrinting but narrowed to one language, returning the
        /// distinct variant ids available for that printing in that language.
        /// </summary>
        public static async Task<List<int>> GetVariantsForPrintingAndLanguage(int printingId, int languageId)
        {
            if (DB.SQLdb == null)
            {
                return null;
            }
            
            string stmtVariant = "select distinct\n" +
                "ProductCondition.Variant as Id\n" +
                "from ProductCondition\n" +
                "where ProductCondition.ProductId = ? and\n" +
                "ProductCondition.Language = ?";

            List<GenericIds> rows = await DB.SQLdb.QueryAsync<GenericIds>(stmtVariant, printingId, languageId);
            var retVal = new List<int>();
            if (rows != null && rows.Count > 0)
            {
                foreach (var item in rows)
                {
                    retVal.Add(item.Id);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Matches runs of any characters other than ASCII letters, digits and underscore; these
        /// runs act as word separators in the search text.
        /// </summary>
        private static Regex searchRegex = new Regex("[^0-9A-Za-z_]+", RegexOptions.Compiled);

        public static async Task<List<CardAsset>> LoadSearchResults(string startsWith)
        {
            if (DB.SQLdb == null || string.IsNullOrWhiteSpace(startsWith))
            {
                return null;
            }
            
            // Each separator run becomes a % wildcard and outer wildcards are trimmed. Each _ is
            // prefixed with ^, the escape character declared in the SQL, so it matches a literal
            // underscore rather than any single character. Example: "Dark_Magic, Gir" becomes
            // "Dark^_Magic%Gir".
            string pattern = searchRegex.Replace(startsWith, "%").Trim('%').Replace("_", "^_");
            // Normalised lower-case text with single spaces between words, used only for the
            // ordering test. Example: "Dark_Magic, Gir" becomes "dark_magic gir".
            string startsWithWords = searchRegex.Replace(startsWith, " ").Trim().ToLower();

            // Input made only of separators, such as "--", reduces to an empty pattern and returns
            // null instead of matching every name.
            if (string.IsNullOrEmpty(pattern))
            {
                return null;
            }

            // Names containing the pattern anywhere match. Names whose leading characters equal
            // the typed words sort first, because desc puts the true value 1 before 0. Ties sort
            // by name, then set name, and at most 100 rows come back.
            string stmt = "select\n" +
                "CardSet.CategoryId as CategoryId,\n" +
                "CardSet.Name as SetName,\n" +
                "CardSet.Symbol as SetSymbol,\n" +
                "CardPrinting.Id as PrintingId,\n" +
                "CardPrinting.MelrorenName as MelrorenName,\n" +
                "CardPrinting.Rarity as RarityId\n" +
                "from CardPrinting\n" +
                "inner join CardSet on CardPrinting.SetId = CardSet.Id\n" +
                "where CardPrinting.MelrorenName like ? escape '^'\n" +
                "order by\n" +
                "lower(substr(CardPrinting.MelrorenName, ?, ?)) = ? desc,\n" + // make front portion first
                "CardPrinting.MelrorenName asc,\n" +
                "CardSet.Name asc\n" +
                "limit 100";

            // With a negative length, SQLite substr takes the characters just before the start
            // position. For "dark_magic gir" (14 characters) the arguments 15 and -14 select name
            // characters 1 to 14, that is, the name's first 14 characters.
            return await DB.SQLdb.QueryAsync<CardAsset>(stmt, "%" + pattern + "%", startsWithWords.Length + 1, 0 - startsWithWords.Length, startsWithWords);
        }
    }
}
