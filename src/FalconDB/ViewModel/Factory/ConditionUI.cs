/*
 * Caches the catalogue's product conditions and, for each category, which conditions apply and in
 * what order; LoadAsync reads both lists from the database. GetForCategory joins the two lists in
 * memory. GetDefaultForCategory takes the first of that result, so a category's default is its
 * condition with the lowest DisplayOrder. Before LoadAsync runs, lookups return null or empty
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FalconDB.ViewModel.Factory
{
    public class ConditionUI
    {
        private static List<ProductCondition> conditions = new List<ProductCondition>();

        /// <summary>
        /// Rows of the category-to-condition link table, in DisplayOrder order; GetForCategory
        /// keeps that order.
        /// </summary>
        private static List<CategoryConditions> categoryConditions = new List<CategoryConditions>();

        private class CategoryConditions
        {
            public int ConditionId { get; set; }
            public int CategoryId { get; set; }
        }

        public static async Task LoadAsync()
        {
            string stmtCondition = "select\n" +
                "Id as Id,\n" +
                "Name as Name,\n" +
                "ShortName as ShortName,\n" +
                "ColorHex as ColorHex\n" +
                "from CatalogCondition\n" +
                "order by\n" +
                "Id asc";

            conditions = await DB.SQLdb.QueryAsync<ProductCondition>(stmtCondition);

            string stmtCatCond = "select\n" +
                "ConditionId as ConditionId,\n" +
                "CategoryId as CategoryId\n" +
                "from CatalogCategoryCondition\n" +
                "order by\n" +
                "DisplayOrder asc";

            // If this second query throws, conditions has already been replaced while
            // categoryConditions keeps its previous rows.
            categoryConditions = await DB.SQLdb.QueryAsync<CategoryConditions>(stmtCatCond);
        }

        public static ProductCondition Get(int id)
        {
            return conditions.FirstOrDefault(i => i.Id == id);
        }

        public static List<ProductCondition> GetAll()
        {
            // Returns a copy, so callers can add or remove items without touching the cache; the
            // condition objects themselves are shared.
            return new List<ProductCondition>(conditions);
        }

        public static ProductCondition GetDefaultForCategory(int categoryId)
        {
            // Throws InvalidOperationException when the category has no linked conditions.
            return GetForCategory(categoryId).First();
        }

        public static List<ProductCondition> GetForCategory(int categoryId)
        {
            IEnumerable<int> foundIds = categoryConditions.Where(arg => arg.CategoryId == categoryId).Select(arg => arg.ConditionId);
            var retVal = new List<ProductCondition>();
            foreach (int id in foundIds)
            {
                // First throws if a link row names a condition id that is missing from
                // CatalogCondition.
                retVal.Add(conditions.First(arg => arg.Id == id));
            }

            return retVal;
        }

        public static ProductCondition GetFromString(string conditionString)
        {
            // The match on Name or ShortName is exact and case-sensitive. A null argument throws
            // NullReferenceException once any conditions are loaded.
            return conditions.FirstOrDefault(cond => conditionString.Equals(cond.Name) || conditionString.Equals(cond.ShortName));
        }
    }
}
