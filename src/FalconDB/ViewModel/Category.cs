/*
 * Data object for a category, with a flag derived from its group icon template.
 */
using System;
using Garsania;

namespace FalconDB.ViewModel
{
    /// <summary>
    /// Category Data Transfer Object (DTO)
    /// </summary>
    public class Category
    {
        public int Id { get; set; }

        public string GameName { get; set; }

        public string ShortName { get; set; }

        public string GameAbbreviation { get; set; }

        public string GroupIconTemplate { get; set; }

        public bool HasOnlyGenericGroupIcon
        {
            get
            {
                // True for null, empty or '%'-free templates; e.g. "a.png" gives true, "a%.png"
                // false.
                return String.IsNullOrEmpty(GroupIconTemplate) || !GroupIconTemplate.Contains("%");
            }
        }
    }
}
