/*
 * Checks that loading printings into the recognizer from a database skips rows without hashes and
 * accepts a row whose only hash is PO63. The helpers find the card picture folder by walking up
 * from the test output folder and read a picture's known hash from hashes.txt. They also build a
 * throwaway SQLite CardPrinting table and feed a picture to the recognizer as a pinned 640 by 480
 * NV21 frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using FalconEye;
using FalconUI.Utils;
using SQLite;
using Xunit;

namespace FalconTests
{
    public class ScanTests
    {
        static readonly string Cards = FindCards();

        /// <summary>
        /// Walks up the parent folders until stubs/FalconEye/cards exists. If no folder has it,
        /// Parent eventually returns null and the loop throws.
        /// </summary>
        static string FindCards()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "FalconEye", "cards")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs", "FalconEye", "cards");
        }

        /// <summary>
        /// Each line holds an id and a hash separated by one space; a repeated id makes
        /// ToDictionary throw.
        /// </summary>
        static Dictionary<int, long> Hashes() => File.ReadAllLines(Path.Combine(Cards, "hashes.txt"))
            .Select(l => l.Split(' ')).ToDictionary(p => int.Parse(p[0]), p => long.Parse(p[1]));

        /// <summary>A recognizer loaded through LoadHashedPrintings from a CardPrinting table of (Id, PI63, PO63) rows.</summary>
        static async Task<FalconEyeCortex> CortexFromCatalog(params (int id, long pi63, long po63)[] rows)
        {
            // Each call gets a new database file named by a GUID, which is deleted once the rows
            // are loaded.
            string path = Path.Combine(Path.GetTempPath(), $"scan-{Guid.NewGuid():N}.sqlite");
            var db = new SQLiteAsyncConnection(path);
            await db.ExecuteAsync("create table CardPrinting (Id integer primary key, PI63 integer, PO63 integer)");
            foreach (var row in rows)
                await db.ExecuteAsync("insert into CardPrinting (Id, PI63, PO63) values (?, ?, ?)", row.id, row.pi63, row.po63);
            var cortex = new FalconEyeCortex();
            await LoadHashedPrintings.LoadHashedPrintingsIntoCortexAsync(cortex, db);
            // Closes the connection before deleting, because the file is still held open until
            // then.
            await db.CloseAsync();
            File.Delete(path);
            return cortex;
        }

        static FrameResult Show(FalconEyeCortex cortex, string picture)
        {
            byte[] nv21 = SamplePictures.ToNv21(Path.Combine(Cards, picture), 640, 480);
            // Pins the array so the garbage collector cannot move it while native code reads from
            // its address; the finally block frees the pin even if processing throws.
            var handle = GCHandle.Alloc(nv21, GCHandleType.Pinned);
            try { return cortex.ProcessFrame(handle.AddrOfPinnedObject(), 640, 480, InputImageFormat.Yuv420SP, 0); }
            finally { handle.Free(); }
        }

        [Fact]
        public async Task PrintingsWithoutHashesAreNotLoadedAndPO63AloneCounts()
        {
            // Row 2001 has only a PO63 hash, taken from picture 1003. Row 2002 has 0 in both hash
            // columns.
            var cortex = await CortexFromCatalog((2001, 0, Hashes()[1003]), (2002, 0, 0));

            // Picture 1003 matches only row 2001, found through its PO63 hash alone.
            Assert.Equal(2001, Assert.Single(Show(cortex, "1003.pgm").Matches).ClosestCardId);
            // A flat frame hashes to 0, which the unscannable row 2002 would otherwise match.
            var flat = new byte[640 * 480 * 3 / 2];
            var handle = GCHandle.Alloc(flat, GCHandleType.Pinned);
            // No match for the flat frame shows row 2002 was never loaded.
            try { Assert.Equal(0, cortex.ProcessFrame(handle.AddrOfPinnedObject(), 640, 480, InputImageFormat.Yuv420SP, 0).MatchesCount); }
            finally { handle.Free(); }
        }
    }
}
