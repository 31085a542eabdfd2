/*
 * Holds imported items and derives summaries from them on each read: a count and a lazy sequence
 * of items with non-empty Error text, and a fresh list of each item's non-null BestGuess.
 */
using System.Collections.Generic;
using System.Linq;

namespace FalconDB.ViewModel.Factory
{
    public class ImportedList
    {
        public string ImportMethod { get; set; }
        /// <summary>
        /// Recounted on every access; an empty Items list gives 0.
        /// </summary>
        public int TotalErrors
        {
            get
            {
                var iErrors = 0;
                foreach (var item in Items)
                    if (!string.IsNullOrEmpty(item.Error))
                        iErrors++;
                return iErrors;
            }
        }

        public List<ImportedItemCandidate> BestGuessList
        {
            get
            {
                var bestGuesses = new List<ImportedItemCandidate>();
                foreach (var item in Items)
                    if (item.BestGuess != null)
                    {
                        bestGuesses.Add(item.BestGuess);
                    }
                return bestGuesses;
            }
        }

        /// <summary>
        /// Deferred query, so it reflects Items as they are when enumerated.
        /// </summary>
        public IEnumerable<ImportedItem> ErrorList => Items.Where(arg => !string.IsNullOrEmpty(arg.Error));

        /// <summary>
        /// Starts empty so the getters work before anything is assigned.
        /// </summary>
        public List<ImportedItem> Items { get; set; } = new List<ImportedItem>();
    }
}
