/*
 * Shows a page of switches that read and change the stored plain-text export options, loading them
 * when the page is built and writing each one back as soon as it is toggled.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FalconUI.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPlainTextPage : ContentPage
    {

        public SettingsPlainTextPage ()
        {
            // Must run before the assignments below, since it creates the named switch cells they
            // set.
            InitializeComponent ();
            // Each switch starts from its stored value, so the page opens showing the current
            // export choices.
            switchHeader.On = Utils.Settings.ExportTextSummary;
            switchQuantity.On = Utils.Settings.ExportTextQuantity;
            switchSetCode.On = Utils.Settings.ExportTextSetCode;
            switchCondition.On = Utils.Settings.ExportTextCondition;
            switchLanguage.On = Utils.Settings.ExportTextLanguage;
            switchVariant.On = Utils.Settings.ExportTextVariant;
            switchPrice.On = Utils.Settings.ExportTextPrice;
        }

        public void SwitchToggled(object sender, ToggledEventArgs e)
        {
            // The cell's AutomationId, not its label, picks which setting to write; an id that
            // matches no case changes nothing.
            switch((sender as SwitchCell).AutomationId)
            {
                // The header switch writes the summary setting.
                case "settingstextSwitchHeader":
                    Utils.Settings.ExportTextSummary = e.Value;
                    break;
                case "settingstextSwitchQuantity":
                    Utils.Settings.ExportTextQuantity = e.Value; 
                    break;
                case "settingstextSwitchSetCode":
                    Utils.Settings.ExportTextSetCode = e.Value;
                    break;
                case "settingstextSwitchCondition":
                    Utils.Settings.ExportTextCondition = e.Value; 
                    break;
                case "settingstextSwitchLanguage":
                    Utils.Settings.ExportTextLanguage = e.Value;
                    break;
                case "settingstextSwitchVariant":
                    Utils.Settings.ExportTextVariant = e.Value; 
                    break;
                case "settingstextSwitchPrice":
                    Utils.Settings.ExportTextPrice = e.Value;
                    break;

            }
        }

    }
}
