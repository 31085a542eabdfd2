/*
 * Caches catalogue languages and the per-category language links the same way ConditionUI handles
 * conditions. LoadAsync fills both lists, GetForCategory joins them in DisplayOrder order, and
 * GetDefaultForCategory picks the first. GetFromProductId is the exception: it queries the
 * database on every call for the distinct languages a product has stock rows in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FalconDB.ViewModel.Factory
{
    public class LanguageUI
    {
        private static List<ProductLanguage> languages = new List<ProductLanguage>();

        /// <summary>
        /// Rows of the category-to-language link table, in DisplayOrder order.
        /// </summary>
        private static List<CategoryLanguages> categoryLanguages = new List<CategoryLanguages>();

        private class CategoryLanguages
        {
            public int LanguageId { get; set; }
            public int CategoryId { get; set; }
        }

        public static async Task LoadAsync()
        {
            string stmtLang = "select\n" +
                "Id as Id,\n" +
                "Name as Name,\n" +
                "ShortName as ShortName\n" +
                "from CatalogLanguage\n" +
                "order by\n" +
                "Id asc";

            languages = await DB.SQLdb.QueryAsync<ProductLanguage>(stmtLang);

            string stmtCatLang = "select\n" +
                "LanguageId as LanguageId,\n" +
                "CategoryId as CategoryId\n" +
                "from CatalogCategoryLanguage\n" +
                "order by\n" +
                "DisplayOrder asc";

            categoryLanguages = await DB.SQLdb.QueryAsync<CategoryLanguages>(stmtCatLang);
        }

        public static ProductLanguage Get(int id)
        {
            return languages.FirstOrDefault(i => i.Id == id);
        }

        public static List<ProductLanguage> GetAll()
        {
            // Returns a copy of the list; the language objects are shared with the cache.
            return new List<ProductLanguage>(languages);
        }

        public static ProductLanguage GetDefaultForCategory(int categoryId)
        {
            // Throws InvalidOperationException when the category has no linked languages. That
            // exception also propagates out of CategoryEntryOptionsHelper.LoadFromDefault.
            return GetForCategory(categoryId).First();
        }

        public static List<ProductLanguage> GetForCategory(int categoryId)
        {
            IEnumerable<int> foundIds = categoryLanguages.Where(arg => arg.CategoryId == categoryId).Select(arg => arg.LanguageId);
            var retVal = new List<ProductLanguage>();
            foreach (int id in foundIds)
            {
                // First throws if a link row names a language id that is missing from
                // CatalogLanguage.
                retVal.Add(languages.First(arg => arg.Id == id));
            }

            return retVal;
        }

        public static async Task<List<ProductLanguage>> GetFromProductId(int productId)
        {
            // The inner join keeps only languages with at least one ProductCondition row for the
            // product. Distinct collapses repeats caused by several condition or variant rows. The
            // query has no order by, so result order is not fixed.
            string langStatement = "select distinct \n" +
                "CL.Id as Id,\n" +
                "CL.Name as Name,\n" +
                "CL.ShortName as ShortName\n" +
                "from CatalogLanguage CL inner join ProductCondition PC on CL.Id = PC.Language where PC.ProductId = ?";

            return await DB.SQLdb.QueryAsync<ProductLanguage>(langStatement, productId);
        }

        public static ProductLanguage GetFromString(string languageString)
        {
            // The match on Name or ShortName is exact and case-sensitive. A null argument throws
            // NullReferenceException once any languages are loaded.
            return languages.FirstOrDefault(lang => languageString.Equals(lang.Name) || languageString.Equals(lang.ShortName));
        }
    }
}
