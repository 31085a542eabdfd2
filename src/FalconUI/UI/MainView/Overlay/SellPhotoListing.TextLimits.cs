/*
 * Holds the title and description length limits, 255 and 5000 characters, as static fields on the
 * photo listing view's partial class.
 */
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.UI.MainView.Overlay;
using FalconUI.UI.Popup;
using FalconUI.Utils;
using Garsania.UI.Controls;
using Garsania.UI.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FalconUI.UI.MainView.Overlay
{
    public partial class SellPhotoListing : ContentView
    {
        private static int TITLE_MAXIMUM_LENGTH = 255;
        private static int DESCRIPTION_MAXIMUM_LENGTH = 5000;
    }
}
