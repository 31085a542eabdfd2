/*
 * Reads the database version and minimum app version from the DBVersion table into LoadedMetadata,
 * keeping the first row, or null when the table is empty.
 */
using FalconS3;
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace FalconDB.ViewModel.Factory
{
    public static class DBMetaUI
    {
        // this can be null if offline
        public static FalconS3.DBMeta LoadedMetadata { get; private set; } = null;

        public static async Task LoadAsync()
        {
            string stmtQuery = "select\n" +
            "          Version as Version,\n" +
            "          MinimumAppVersion as MinimumAppVersion\n" +
            "          from DBVersion";

            // Each call replaces any previously loaded value.
            LoadedMetadata = (await DB.SQLdb.QueryAsync<FalconS3.DBMeta>(stmtQuery)).FirstOrDefault();
        }
    }
}
