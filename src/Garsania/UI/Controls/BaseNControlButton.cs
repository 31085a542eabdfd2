/*
 * Makes a drawn view act as a pressable button. On touch start it scales to the subclass's
 * ClickAnimationScale. On cancel or end it scales back to 1. Only on end does it run the bound
 * Command with CommandParameter. Command and CommandParameter are bindable properties, so both can
 * come from data binding.
 */
using Xamarin.Forms;
using System.Windows.Input;
using System.Collections.Generic;
using NControl.Abstractions;

namespace Garsania.UI.Controls {
    public abstract class BaseNControlButton : NControlView {
        public static BindableProperty CommandProperty = BindableProperty.Create(
    propertyName: "Command",
    returnType: typeof(ICommand),
    declaringType: typeof(BaseNControlButton),
    defaultValue: default(ICommand),
    defaultBindingMode: BindingMode.OneWay,
    propertyChanged: (bindable, oldValue, newValue) => ((BaseNControlButton)bindable).Command = (ICommand)(newValue));
        public static BindableProperty CommandParameterProperty = BindableProperty.Create(
    propertyName: "CommandParameter",
    returnType: typeof(object),
    declaringType: typeof(BaseNControlButton),
    defaultValue: null,
    defaultBindingMode: BindingMode.OneWay,
    propertyChanged: (bindable, oldValue, newValue) => ((BaseNControlButton)bindable).CommandParameter = newValue);

        public ICommand Command {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
        public object CommandParameter {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public override bool TouchesBegan (IEnumerable<NGraphics.Point> points) {
            base.TouchesBegan (points);
            if (IsEnabled) {
                // The press animation runs over 65 ms, the same duration used to restore the scale
                // on cancel and end.
                this.ScaleTo (ClickAnimationScale, 65, Easing.CubicInOut);
            }
            return true;
        }

        public override bool TouchesCancelled (IEnumerable<NGraphics.Point> points) {
            base.TouchesCancelled (points);
            if (IsEnabled) {
                this.ScaleTo (1, 65, Easing.CubicInOut);
            }
            return true;
        }

        public override bool TouchesEnded (IEnumerable<NGraphics.Point> points) {
            base.TouchesEnded (points);
            if (IsEnabled) {
                this.ScaleTo (1, 65, Easing.CubicInOut);
                // The command fires only on release, so a cancelled touch shrinks and restores the
                // button without running it.
                ExecuteCommand ();
            }
            return true;
        }

        bool ExecuteCommand () {
            var result = false;

            // CanExecute gets the same parameter later passed to Execute. The method returns false
            // when the button is disabled, has no command or the command refuses. TouchesEnded
            // ignores that result.
            if (IsEnabled && Command != null && Command.CanExecute (CommandParameter)) {
                Command.Execute (CommandParameter);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Scale factor held while the button is pressed. For example, 0.9 shrinks it to 90% until
        /// release sets it back to 1.
        /// </summary>
        public abstract double ClickAnimationScale { get; }
    }
}
