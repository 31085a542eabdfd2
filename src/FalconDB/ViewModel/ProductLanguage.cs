using System;
using FalconDB.DataModel;

namespace FalconDB.ViewModel
{
    /// <summary>
    /// Product Language Data Transfer Object (DTO)
    /// </summary>
    public class ProductLanguage
    {
        /// <summary>
        /// Language row as loaded from the card database; ToString gives the full name for pickers.
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
