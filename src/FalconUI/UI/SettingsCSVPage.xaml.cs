/*
 * Shows one switch per CSV export column and keeps each switch in step with a matching flag in
 * Utils.Settings. The constructor copies the stored flags into the switches, and SwitchToggled
 * writes a flag back when its switch changes, choosing the flag by the switch's AutomationId.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FalconUI.UI {
  public partial class SettingsCSVPage : ContentPage {
    public SettingsCSVPage() {
      // Builds the named switch controls from the XAML, so it has to run before any of them is
      // read or set below.
      InitializeComponent();

      // Each switch starts at its stored value, so reopening the page shows the choices last
      // saved.
      switchCount.On = Utils.Settings.ExportCSVCount;
      switchName.On = Utils.Settings.ExportCSVName;
      switchSimpleName.On = Utils.Settings.ExportCSVSimpleName;
      switchEdition.On = Utils.Settings.ExportCSVEdition;
      switchCardNumber.On = Utils.Settings.ExportCSVCardNumber;
      switchSetCode.On = Utils.Settings.ExportCSVSetCode;
      switchGathererID.On = Utils.Settings.ExportCSVGathererID;
      switchCondition.On = Utils.Settings.ExportCSVCondition;
      switchLanguage.On = Utils.Settings.ExportCSVLanguage;
      switchVariant.On = Utils.Settings.ExportCSVVariant;
      switchRarity.On = Utils.Settings.ExportCSVRarity;
      switchProductID.On = Utils.Settings.ExportCSVProductID;
      switchSKU.On = Utils.Settings.ExportCSVSKU;
      switchPrice.On = Utils.Settings.ExportCSVPrice;
      switchPriceEach.On = Utils.Settings.ExportCSVPriceEach;
    }

    /// <summary>
    /// Expects sender to be a SwitchCell, and e.Value holds its new on/off state.
    /// </summary>
    public void SwitchToggled(object sender, ToggledEventArgs e) {
      string id = (sender as SwitchCell).AutomationId;

      // IDs match exactly, case included, and an ID with no case changes no setting. For example,
      // turning off the cell with ID settingscsvSwitchPrice sets ExportCSVPrice to false.
      switch (id) {
        case "settingscsvSwitchCount":
          Utils.Settings.ExportCSVCount = e.Value;
          break;

        case "settingscsvSwitchName":
          Utils.Settings.ExportCSVName = e.Value;
          break;

        case "settingscsvSwitchSimpleName":
          Utils.Settings.ExportCSVSimpleName = e.Value;
          break;

        case "settingscsvSwitchEdition":
          Utils.Settings.ExportCSVEdition = e.Value;
          break;

        case "settingscsvSwitchCardNumber":
          Utils.Settings.ExportCSVCardNumber = e.Value;
          break;

        case "settingscsvSwitchSetCode":
          Utils.Settings.ExportCSVSetCode = e.Value;
          break;

        case "settingscsvSwitchGathererID":
          Utils.Settings.ExportCSVGathererID = e.Value;
          break;

        case "settingscsvSwitchCondition":
          Utils.Settings.ExportCSVCondition = e.Value;
          break;

        case "settingscsvSwitchLanguage":
          Utils.Settings.ExportCSVLanguage = e.Value;
          break;

        case "settingscsvSwitchVariant":
          Utils.Settings.ExportCSVVariant = e.Value;
          break;

        case "settingscsvSwitchRarity":
          Utils.Settings.ExportCSVRarity = e.Value;
          break;

        case "settingscsvSwitchProductID":
          Utils.Settings.ExportCSVProductID = e.Value;
          break;

        case "settingscsvSwitchSKU":
          Utils.Settings.ExportCSVSKU = e.Value;
          break;

        case "settingscsvSwitchPrice":
          Utils.Settings.ExportCSVPrice = e.Value;
          break;

        // A new column needs a case here as well as a line in the constructor.
        case "settingscsvSwitchPriceEach":
          Utils.Settings.ExportCSVPriceEach = e.Value;
          break;
      }
    }
  }
}
