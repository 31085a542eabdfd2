/*
 * Caches rarities from CatalogRarity, ordered by id, for lookup by id or as a copied list.
 * LoadAsync first queries with the IsFoil column. If SQLite rejects that query, it logs the error
 * and retries without the column, leaving IsFoil at its property default on every loaded rarity.
 */
using NLog;
using Garsania.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using FalconDB;

using SQLite;

using Xamarin.Forms;

namespace FalconDB.ViewModel.Factory
{
    public static class RarityUI
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private static List<ProductRarity> rarities = new List<ProductRarity>();

        public static async Task LoadAsync()
        {
            try
            {
                string stmtQuery = "select\n" +
                   "Id as Id,\n" +
                   "Name as Name,\n" +
                   "ShortName as ShortName,\n" +
                   "Symbol as Symbol,\n" +
                   "IsFoil as IsFoil\n" +
                   "from CatalogRarity\n" +
                   "order by\n" +
                   "Id asc";

                rarities = await DB.SQLdb.QueryAsync<ProductRarity>(stmtQuery);
            }
            catch (SQLiteException ex)
            {
                Logging.ReportError(Log, ex, "Cannot read CatalogRarity table... probably an older DB?  Trying an old query...", null);

                // Old DB version does not have IsFoil column
                string stmtQuery = "select\n" +
                    "Id as Id,\n" +
                    "Name as Name,\n" +
                    "ShortName as ShortName,\n" +
                    "Symbol as Symbol\n" +
                    "from CatalogRarity\n" +
                    "order by\n" +
                    "Id asc";

                rarities = await DB.SQLdb.QueryAsync<ProductRarity>(stmtQuery);
            }
        }

        public static ProductRarity Get(int id)
        {
            // Returns null for an unknown id or before any load.
            return rarities.FirstOrDefault(i => i.Id == id);
        }

        public static List<ProductRarity> GetAll()
        {
            // Returns a copy, so changes to the returned list do not affect the cache.
            return new List<ProductRarity>(rarities);
        }
    }
}
