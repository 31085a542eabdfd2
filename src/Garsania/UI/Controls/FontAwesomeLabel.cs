/*
 * Gives a Label subclass for showing icons: Text is set to one of the FA string constants, and the
 * bindable UseSolidFont flag tells the platform renderer which of the two icon typefaces to apply.
 * The class holds only that flag and the glyph strings; it does no drawing or font loading itself,
 * so a new glyph only needs a new constant, with no other code changes here.
 */
using Xamarin.Forms;

namespace Garsania.UI.Controls
{
    /// <summary>
    /// Label drawn in the Font Awesome icon font (solid or light, chosen by UseSolidFont); its
    /// renderer sets the typeface. The FA constants are the glyphs' code points.
    /// </summary>
    public class FontAwesomeLabel : Label
    {
        /// <summary>
        /// Registered with a default of true, so a label uses the solid face unless the flag is set
        /// to false. Because it is bindable, it can also be set from XAML, a style or a binding.
        /// Its name comes from nameof, so renaming the property keeps the two in step.
        /// </summary>
        public static readonly BindableProperty UseSolidFontProperty =
            BindableProperty.Create(nameof(UseSolidFont), typeof(bool), typeof(FontAwesomeLabel), true);

        public bool UseSolidFont
        {
            get { return (bool)GetValue(UseSolidFontProperty); }
            set { SetValue(UseSolidFontProperty, value); }
        }

        /// <summary>
        /// Each constant is a one-character string meant to be assigned to Text here, or to FAIcon
        /// on CircularButtonControl. As const values they are copied into the code that uses them,
        /// so changing one means rebuilding that code as well.
        /// </summary>
        public const string FABars = "\uf0c9";
        public const string FABolt = "\uf0e7";
        public const string FABoxFull = "\uf49c";
        public const string FACameraAlt = "\uf332";
        public const string FACheckCircle = "\uf058";
        public const string FAChevronDown = "\uf078";
        public const string FAChevronLeft = "\uf053";
        public const string FAChevronRight = "\uf054";
        public const string FAChevronUp = "\uf077";
        public const string FACircle = "\uf111";
        public const string FACircleONotch = "\uf1ce";
        public const string FAClipboardList = "\uf46d";
        public const string FAClipboard = "\uf328";
        public const string FACog = "\uf013";
        public const string FAEllipsisH = "\uf141";
        public const string FAEnvelope = "\uf0e0";
        public const string FAExclamationCircle = "\uf06a";
        public const string FAExclamationTriangle = "\uf071";
        public const string FAExternalLink = "\uf08e";
        public const string FAEye = "\uf06e";
        public const string FAEyeSlash = "\uf070";
        public const string FALink = "\uf0c1";
        public const string FAMinus = "\uf068";
        public const string FAPauseCircle = "\uf28b";
        public const string FAPencil = "\uf040";
        public const string FAPlayCircle = "\uf144";
        public const string FAPlus = "\uf067";
        public const string FAPlusCircle = "\uf055";
        public const string FAQuestionCircle = "\uf059";
        public const string FASearch = "\uf002";
        public const string FAShoppingCart = "\uf07a";
        public const string FASignOut = "\uf08b";
        public const string FASortAlphaAsc = "\uf15d";
        public const string FASpinner = "\uf110";
        public const string FAStore = "\uf54e";
        public const string FATag = "\uf02b";
        public const string FATimes = "\uf00d";
        public const string FATimesCircle = "\uf057";
        public const string FATrashAlt = "\uf2ed";
        public const string FATreasureChest = "\uf723";
        public const string FAUsdCircle = "\uf2e8";
        public const string FAUserCircle = "\uf2bd";
    }
}
