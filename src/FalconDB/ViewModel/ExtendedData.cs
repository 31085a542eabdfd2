using Newtonsoft.Json;
using Garsania.Utils;
using FalconDB;
using SQLite;
using NLog;

namespace FalconDB.ViewModel
{
    //Persists various bits and pieces about a card which aren't known to the global catalogs but which our app has figured out.
    public class ExtendedData
    {
        /// <summary>
        /// Controls how Title and Value are laid out when shown.
        /// </summary>
        public enum Display
        {
            Inline, //Text appears on the same line with a header indicating what the text is.
            MultiLine, //Text appears below a header indicating what it is.
            InlineItalics, //All of the above, but in italics
            MultiLineItalics,
        }

        public int CategoryId { get; set; }
        /// <summary>
        /// Presumably orders entries within a category; the shown code does not use it.
        /// </summary>
        public int DisplayOrder { get; set; }
        public Display DisplayType { get; set; }
        public string Title { get; set; }
        public string Value { get; set; }
    }
}
