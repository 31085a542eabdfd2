using System;
using Xamarin.Forms;

namespace FalconDB.ViewModel
{
    /// <summary>
    /// Product Condition Data Transfer Object (DTO)
    /// </summary>
    public class ProductCondition
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        private string colorHex;

        /// <summary>
        /// Color representation of the condition in a hex string or HTML name
        /// </summary>
        /// <value></value>
        public string ColorHex
        {
            get { return colorHex;  }
            // Setting the hex string also sets Color, so the two never differ; Color has no public
            // setter.
            set
            {
                colorHex = value;
                // Color.FromHex parses hex forms such as "#RGB" or "#AARRGGBB"; a value it can't
                // parse gives a default colour.
                Color = Color.FromHex(colorHex);
            }
        }

        /// <summary>
        /// Color representation of the condition for the UI
        /// </summary>
        /// <value></value>
        public Color Color { get; private set;  }

        public override string ToString()
        {
            return Name;
        }
        
    }
}
