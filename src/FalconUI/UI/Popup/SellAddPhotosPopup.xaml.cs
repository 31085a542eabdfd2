/*
 * Runs a popup where a seller fills the photo slots of a listing, from one of five titled
 * placeholders up to five photos. The constructor wires the close buttons and the tips link, then
 * builds the grid from the listing's current photos. ResetPhotoGridDisplay rebuilds every cell
 * from photoListing.Photos. Empty slots start AddPhoto, which picks an image from the camera or
 * library, checks it, stores it at that index and starts its upload. Filled slots open the photo
 * detail, offer a retry for failed uploads, or delete after confirmation. Each change goes through
 * SetPhotoAtIndex and is followed by a full rebuild, so the grid always mirrors the listing.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Garsania.UI.Popup;
using Garsania.UI;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Essentials;

using FalconUI.Utils;
using Garsania.UI.Controls;
using Rg.Plugins.Popup.Pages;
using FalconUI.ViewModel;
using FalconUI.UI.MainView.Overlay;

namespace FalconUI.UI.Popup
{
    public partial class SellAddPhotosPopup : CloseablePopup
    {
        /// <summary>
        /// Host page used for alerts, image validation and opening the photo detail popup.
        /// </summary>
        MainPage mainPage;
        /// <summary>
        /// The listing whose Photos array holds the state of the grid; slots are changed only
        /// through SetPhotoAtIndex.
        /// </summary>
        Listo photoListing;

        public SellAddPhotosPopup(MainPage parent, Listo listo)
        {
            this.mainPage = parent;
            this.photoListing = listo;
            // Must run before the XAML-defined controls below (buttonClose, labelTips and the
            // rest) are used.
            InitializeComponent();

            //setup animation
            Animation = new ScaleAnimation {
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,

                ScaleIn = 1,
                ScaleOut = 1,

                EasingIn = Easing.CubicInOut,
                EasingOut = Easing.CubicIn,

                DurationIn = 250,
                DurationOut = 200,
            };

            buttonClose.Text = FontAwesomeLabel.FAChevronLeft + " Done";
            buttonClose.Command = new Command(async () => {
                await Close(true); //click is handled on popup close.
            });

            buttonCloseBottom.Command = new Command(async () => {
                await Close(true); //click is handled on popup close.
            });

            // Tapping the tips label opens a help article through Xamarin.Essentials Launcher.
            TapGestureRecognizer tips = new TapGestureRecognizer();
            tips.Tapped += (s, e) => {
                Launcher.OpenAsync(new Uri("https://help.example/articles/tips-for-listings-with-photos"));
            };
            labelTips.GestureRecognizers.Add(tips);

            // First build of the grid, which shows any photos the listing already holds.
            ResetPhotoGridDisplay();
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            // The screen is reported only after the opening animation finishes.
            Analytics.ScreenChange(Analytics.Screen.SellAddPhotos);
            await base.OnAppearingAnimationEndAsync();
        }

        #region Photo Grid
        /// <summary>
        /// Fills slot index with a new photo; a cancelled menu returns before the try block, so the
        /// grid is not rebuilt in that case.
        /// </summary>
        async Task AddPhoto(int index)
        {
            string action = await MenuPopup.ShowMenu(new string[] { "Take Photo", "Choose From Library" });
            if(string.IsNullOrEmpty(action))
            {
                //user cancelled
                return;
            }

            try
            {
                CapturedImage file = null;
                // Any other menu result leaves file null, and that null goes to CheckImageIsValid
                // unchanged.
                switch (action)
                {
                    case "Take Photo":
                        file = await CapturedImage.AcquirePhotoAsync(true);
                        break;
                    case "Choose From Library":
                        file = await CapturedImage.AcquirePhotoAsync(false);
                        break;
                }

                if(await SellPhotoListing.CheckImageIsValid(mainPage, file))
                {
                    Analytics.LogEvent(Analytics.Event.SellPhotoAdded);
                    ListoPhoto newPhoto = new ListoPhoto
                    {
                        File = file
                    };
                    // The photo is stored in its slot before Upload is called, so the rebuilt grid
                    // shows it while the upload runs.
                    this.photoListing.SetPhotoAtIndex(index, newPhoto);
                    newPhoto.Upload();
                }
            }
            catch (Exception e)
            {
                // The title reuses the menu choice, e.g. "Could Not Take Photo"; a null message
                // becomes an empty string.
                await mainPage.DisplayAlert("Could Not " + action, e.Message ?? "", "Ok");
            }
            finally
            {
                // Rebuilds after success, after an invalid image and after an exception, so the
                // grid matches the listing in every case.
                ResetPhotoGridDisplay();
            }
        }

        ///<summary>
        /// Displays the photos in the grid's columns, and provides a blank placholder on empty photo
        ///</summary>
        void ResetPhotoGridDisplay()
        {
            // An array with an explicit size and an initializer compiles only if MAX_PHOTOS is a
            // constant equal to 5; titles[i] labels empty slot i.
            string[] titles = new string[Listo.MAX_PHOTOS]
            {
                "Main Photo",
                "Back View",
                "Close-Up",
                "Edge Detail",
                "Back Detail"
            };
            // The theme colour is reused at 0.7 alpha as the background of the delete badge.
            Color colorTCGcherry = (Color)Application.Current.Resources["TCGcherry"];

            int photoCount = 0;
            int numColumns = gridImages.ColumnDefinitions.Count;
            // Removing all children drops the old cells and their tap handlers, so each call
            // starts from an empty grid.
            gridImages.Children.Clear();
            for (int i = 0; i < Listo.MAX_PHOTOS; i++)
            {
                ListoPhoto photo = this.photoListing.Photos[i];
                if(photo != null)
                {
                    View photoView = SellPhotoListing.GetPhotoCell(photo, null);
                    gridImages.Children.Add(photoView);

                    //add a button to delete
                    FontAwesomeLabel deleteButton = new FontAwesomeLabel
                    {
                        AutomationId = "addphotosLabelDelete" + i,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(5, 5, 5, 5),
                        HeightRequest = 32,
                        WidthRequest = 32,
                        BackgroundColor = Color.FromRgba(colorTCGcherry.R, colorTCGcherry.G, colorTCGcherry.B, 0.7),
                        TextColor = Color.White,
                        Text = FontAwesomeLabel.FATrashAlt,
                        FontSize = 18
                    };

                    // A 44x44 hit area around the 32x32 icon gives a larger tap target.
                    ContentView deleteButtonHitbox = new ContentView
                    {
                        HeightRequest = 44,
                        WidthRequest = 44,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Content = deleteButton
                    };

                    // The closures capture this copy, because a for loop has a single i that would
                    // read MAX_PHOTOS by the time of the tap.
                    int tapIndex = i;
                    TapGestureRecognizer viewImageTap = new TapGestureRecognizer();
                    viewImageTap.Tapped += async (s, e) => {
                        //view yes
                        var tappedPhoto = photoListing.Photos[tapIndex];
                        if(tappedPhoto != null)
                        {
                            bool tryUploadAgain = false;
                            // For a failed upload, "Try Again" restarts the upload and skips the
                            // detail view; "Not Now" falls through to the detail view.
                            if (tappedPhoto.UploadInError)
                            {
                                tryUploadAgain = await mainPage.DisplayAlert("Upload Error", "There was an error uploading: " + tappedPhoto.UploadError, "Try Again", "Not Now");
                                if (tryUploadAgain)
                                {
                                    tappedPhoto.Upload();
                                }
                            }

                            if (!tryUploadAgain)
                            {
                                try
                                {
                                    var photoDetailPopup = new SellPhotoDetailPopup(this.mainPage, tappedPhoto);
                                    await photoDetailPopup.Show();
                                    await photoDetailPopup.PopupClosedTask;
                                }
                                finally
                                {
                                    // Reports this screen again after the detail popup closes,
                                    // even if showing it threw.
                                    Analytics.ScreenChange(Analytics.Screen.SellAddPhotos);
                                }
                            }
                        }
                    };
                    photoView.GestureRecognizers.Add(viewImageTap);

                    TapGestureRecognizer deletePhotoTap = new TapGestureRecognizer();
                    deletePhotoTap.Tapped += async (s, e) => {
                        //delete
                        if(photoListing.Photos[tapIndex] != null)
                        {
                            // The slot is cleared and the grid rebuilt only after the user picks
                            // "Delete".
                            bool yes = await mainPage.DisplayAlert("Delete Photo?", "Are you sure you want to delete this photo?", "Delete", "Keep");
                            if (yes)
                            {
                                Analytics.LogEvent(Analytics.Event.SellPhotoDeleted);
                                this.photoListing.SetPhotoAtIndex(tapIndex, null);
                                ResetPhotoGridDisplay();
                            }
                        }
                    };
                    deleteButtonHitbox.GestureRecognizers.Add(deletePhotoTap);

                    (photoView as Grid).Children.Add(deleteButtonHitbox);

                    // Slots fill row by row; e.g. with 3 columns, slot 4 goes to column 1, row 1.
                    Grid.SetColumn(photoView, i % numColumns);
                    Grid.SetRow(photoView, i / numColumns);
                    photoCount++;
                }
                else
                {
                    // An empty slot gets a placeholder cell labelled with its title, e.g.
                    // "Close-Up" for slot 2.
                    View uploadSlot = SellPhotoListing.GetPhotoCell(null, titles[i]);

                    int tapIndex = i;
                    TapGestureRecognizer addImageTap = new TapGestureRecognizer();
                    addImageTap.Tapped += async (s, e) => {
                        await AddPhoto(tapIndex);
                    };
                    uploadSlot.GestureRecognizers.Add(addImageTap);

                    gridImages.Children.Add(uploadSlot);
                    Grid.SetColumn(uploadSlot, i % numColumns);
                    Grid.SetRow(uploadSlot, i / numColumns);
                }
            }
            // Counts filled slots only; e.g. photos in slots 0 and 3 show "2 / 5".
            labelPhotoCount.Text = string.Format("{0} / 5", photoCount);
        }
        #endregion
    }
}
