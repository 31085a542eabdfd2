/*
 * Data object for a product rarity, shown by its Name wherever converted to text.
 */
using FalconDB.DataModel;

namespace FalconDB.ViewModel
{
    public class ProductRarity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public string Symbol { get; set; }

        public bool IsFoil { get; set; }

        public override string ToString()
        {
            // Null if Name is unset.
            return Name;
        }
    }
}
