using System.Collections.Generic;
using System.Threading.Tasks;
using FalconEye;
using SQLite;

namespace FalconUI.Utils
{
    /// <summary>
    /// Fills the recognizer with the scannable printings of the card database: those with a PI63 or
    /// PO63 hash, each nonzero hash matching its printing.
    /// </summary>
    public static class LoadHashedPrintings
    {
        private class HashedPrinting
        {
            public int Id { get; set; }
            public long PI63 { get; set; }
            public long PO63 { get; set; }
        }

        public static async Task LoadHashedPrintingsIntoCortexAsync(FalconEyeCortex cortex, SQLiteAsyncConnection db)
        {
            var rows = await db.QueryAsync<HashedPrinting>("select Id, PI63, PO63 from CardPrinting where PI63 != 0 or PO63 != 0");
            var hashes = new List<(int, long)>();
            foreach (var row in rows)
            {
                if (row.PI63 != 0)
                    hashes.Add((row.Id, row.PI63));
                if (row.PO63 != 0)
                    hashes.Add((row.Id, row.PO63));
            }
            cortex.LoadHashedPrintings(hashes);
        }
    }
}
