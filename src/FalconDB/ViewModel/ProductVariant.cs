/*
 * Data object for a product variant, with a foil flag, that converts to text as its Name.
 */
using System;
using FalconDB.DataModel;

namespace FalconDB.ViewModel
{
    /// <summary>
    /// Product Variant Data Transfer Object (DTO)
    /// </summary>
    public class ProductVariant
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public bool IsFoil { get; set; }

        public override string ToString()
        {
            // Null when Name is unset.
            return Name;
        }
    }
}
