using System.Collections.Generic;

using CsvHelper;

namespace FalconDB.ViewModel.Factory
{
    /// <summary>
    /// One possible match for a pasted line; Quantity, ProductConditionId and PrintingId are what
    /// SaveUserListCards stores.
    /// </summary>
    public class ImportedItemCandidate : ICardAsset
    {
        /// <summary>
        /// How many of this item is in the user's collection/list
        /// </summary>
        /// <value></value>
        public int Quantity { get; set; }
        
        /// <summary>
        /// The Database.ProductCondition.Id value
        /// </summary>
        /// <value></value>
        public int ProductConditionId { get; set; }

        /// <summary>
        /// Older field getting phased-out. Don't get too attached...
        /// The Product.Id value
        /// </summary>
        /// <value></value>
        public int PrintingId { get; set; }

        /// <summary>
        /// How confident the importing process is in this match
        /// </summary>
        /// <value></value>
        public float Confidence { get; set; }
    }

    public class ImportedItem
    {
        /// <summary>
        /// Highest Confidence wins; on a tie the earlier candidate is kept because the comparison
        /// is strict. Returns null when there are no candidates.
        /// </summary>
        public ImportedItemCandidate BestGuess
        {
            get
            {
                if (Candidates.Count > 0)
                {
                    ImportedItemCandidate best = Candidates[0];
                    foreach (ImportedItemCandidate c in Candidates)
                    {
                        if (c.Confidence > best.Confidence)
                            best = c;
                    }
                    return best;
                }
                return null;
            }
        }

        /// <summary>
        /// Starts as an empty list so BestGuess can read Count without a null check, unless a
        /// caller sets it to null.
        /// </summary>
        public List<ImportedItemCandidate> Candidates { get; set; } = new List<ImportedItemCandidate>();

        public string Error { get; set; }

        /// <summary>
        /// The line of text parsed to create this item/candidate list
        /// </summary>
        /// <value></value>
        public string SourceLine { get; set; }
    }
}
