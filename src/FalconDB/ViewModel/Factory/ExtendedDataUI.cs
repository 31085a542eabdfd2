/*
 * Loads display definitions for extended product fields from ExtendedDataUIField, sorted by
 * category and then DisplayOrder, and filters them per category. Any load failure is logged and
 * leaves an empty list, so GetForCategory then returns empty lists instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NLog;
using Garsania.Utils;

using Xamarin.Forms;

namespace FalconDB.ViewModel.Factory
{
    public static class ExtendedDataUI
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private static List<ExtendedData> extendedData = new List<ExtendedData>();

        public static async Task LoadAsync()
        {
            try
            {
                string stmtQuery = "select\n" +
                    "CategoryId as CategoryId,\n" +
                    "DisplayOrder as DisplayOrder,\n" +
                    "DisplayType as DisplayType,\n" +
                    "Title as Title,\n" +
                    "Value as Value\n" +
                    "from ExtendedDataUIField\n" +
                    "order by\n" +
                    "CategoryId asc,\n" +
                    "DisplayOrder asc";

                extendedData = await DB.SQLdb.QueryAsync<ExtendedData>(stmtQuery);
            }
            catch (Exception ex)
            {
                Logging.ReportError(Log, ex, "Error loading ExtendedDataUI", null);
                // Resets to empty rather than keeping rows from an earlier successful load.
                extendedData = new List<ExtendedData>();
            }
        }

        public static List<ExtendedData> GetForCategory(int categoryId)
        {
            // Returns a new list in DisplayOrder order, because Where keeps the loaded sort. The
            // list is empty for an unknown category.
            return extendedData.Where(arg => arg.CategoryId == categoryId).ToList();
        }
    }
}
