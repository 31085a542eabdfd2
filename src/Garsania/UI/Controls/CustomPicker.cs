/*
 * Extends Picker with a bindable BorderColor that defaults to black. Nothing in this class draws
 * with it.
 */
using Xamarin.Forms;

namespace Garsania.UI.Controls
{
    public class CustomPicker : Picker
    {

        public CustomPicker()
        {
        }

        /// <summary>
        /// With TwoWay as the default mode, a binding that gives no mode also writes changes back
        /// to its source.
        /// </summary>
        public static BindableProperty BorderColorProperty = BindableProperty.Create(
          propertyName: "BorderColor",
          returnType: typeof(Color),
          declaringType: typeof(CustomPicker),
          defaultValue: Color.Black,
          defaultBindingMode: BindingMode.TwoWay);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
    }
}
