using System.Threading.Tasks;
using FalconUI.UI.Controls;
using Garsania.UI.Popup;
using Xamarin.Forms;

namespace FalconUI.UI.Popup
{
    /// <summary>
    /// Camera scan pop-up. Callers await ScannedProduct, which gets the scan result or null if the
    /// pop-up closes without a scan.
    /// </summary>
    public class WebScannerPopup : CloseablePopup
    {
        private ScannerControl scannerControl;
        private ContentView scannerContainer;
        /// <summary>
        /// It is completed only by TrySetResult, so whichever result comes first wins and later
        /// ones are ignored.
        /// </summary>
        private TaskCompletionSource<ScanEventArgs> taskFinishedScan;
        public Task<ScanEventArgs> ScannedProduct => taskFinishedScan.Task;

        public WebScannerPopup()
        {
            taskFinishedScan = new TaskCompletionSource<ScanEventArgs>();

            var closeButton = new Button
            {
                AutomationId = "webButtonScannerClose",
                Text = "Close"
            };

            closeButton.Clicked += async (sender, e) =>
            {
                await Close(true);
            };

            scannerContainer = new ContentView() { BackgroundColor = Color.Black };

            var grid = new Grid
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition() {Height = new GridLength(44)}
                }
            };

            grid.Children.Add(scannerContainer, 0, 0);
            grid.Children.Add(closeButton, 0, 1);

            Content = grid;
        }

        protected override void OnAppearingAnimationEnd()
        {
            //create a new scanner control instance every time the scanner is presented
            //a preview view can only have one parent, so we need to construct a new one
            //each time. Otherwise, we'd get a native crash
            scannerControl = new ScannerControl()
            {
                AutomationId = "webScannerControl"
            };
            // The handler is removed when the pop-up starts to disappear, so a scan cannot arrive
            // after the control is detached.
            scannerControl.ProductScanned += ScannerControl_ProductScanned;

            //it is also important to dispose of the native view when dismissed
            //releasing camera resources is good practice
            scannerContainer.Content = scannerControl;

            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearingAnimationBegin()
        {
            scannerControl.ProductScanned -= ScannerControl_ProductScanned;
            // Removing the control from the container is what lets the next appearance attach a
            // new preview without a second parent.
            scannerContainer.Content = null;

            base.OnDisappearingAnimationBegin();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Null means no scan. After a successful scan this call does nothing, because the
            // result is already set.
            taskFinishedScan.TrySetResult(null);
        }

        private async void ScannerControl_ProductScanned(object sender, ScanEventArgs e)
        {
            Utils.Sound.Play(Utils.Sound.Effect.Scanned);
            // The result is set before closing, so OnDisappearing's null cannot replace it.
            taskFinishedScan.TrySetResult(e);
            await Close(true);
        }
    }
}
