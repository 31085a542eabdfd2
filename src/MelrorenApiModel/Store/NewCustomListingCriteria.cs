using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelrorenApiModel.Store
{
    /// <summary>
    ///     Required criteria for creating a custom listing.
    /// </summary>
    public class NewCustomListingCriteria
    {
        /// <summary>
        ///     The SKU ID of the card to list.
        /// </summary>
        public long SkuId { get; set; }

        /// <summary>
        ///     The price of the card as a decimal value.
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        ///     The quantity of cards to list.
        /// </summary>
        public short Quantity { get; set; }

        /// <summary>
        ///     The custom desired title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        ///     The custom desired description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     The list of photo IDs.
        /// </summary>
        public IEnumerable<string> PhotoIds { get; set; }
    }
}
