/*
 * Holds the card games read from the CardGame table, ordered by id, and offers lookups by id.
 * LoadAsync replaces Items wholesale. When the database is offline, LoadAsync leaves Items as it
 * was, which is empty if nothing was loaded before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace FalconDB.ViewModel.Factory
{
    public static class CategoryUI
    {
        /// <summary>
        /// Only LoadAsync can swap the list, but callers receive the live list rather than a copy.
        /// </summary>
        public static List<Category> Items { get; private set; } = new List<Category>();

        public static int CATEGORY_MAGIC = 1;

        public static int CATEGORY_YUGIOH = 2;

        public static int CATEGORY_POKEMON = 3;

        public static async Task LoadAsync() {
            if (DB.SQLdb == null)
            {
                return; // offline
            }

            string stmtQuery = "select\n" +
                "                Id as Id,\n" +
                "                GameName as GameName,\n" +
                "                ShortName as ShortName,\n" +
                "                GameAbbreviation as GameAbbreviation,\n" +
                "                GroupIconTemplate as GroupIconTemplate\n" +
                "                from CardGame\n" +
                "                order by\n" +
                "                Id asc";

            Items = await DB.SQLdb.QueryAsync<Category>(stmtQuery);
        }

        public static Category Get(int id)
        {
            return Items.FirstOrDefault(i => i.Id == id);
        }

        public static Category GetDefault()
        {
            // Throws InvalidOperationException when Items is empty, such as before LoadAsync or
            // while offline. Otherwise it returns the lowest id, because the query orders by id.
            return Items.First();
        }

        public static string GetAbbreviation(int id)
        {
            // An unknown id and a null abbreviation both give "Unknown".
            return Get(id)?.GameAbbreviation ?? "Unknown";
        }
    }
}
