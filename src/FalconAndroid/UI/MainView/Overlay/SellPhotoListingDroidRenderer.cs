/*
 * Links the shared SellPhotoListing view to Android through the assembly-level ExportRenderer
 * attribute, so Xamarin.Forms uses this renderer for it.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using FalconUI.UI.MainView.Overlay;
using FalconAndroid.UI.MainView;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Util;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using AndroidX.Core.Widget;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using FalconAndroid.UI.MainView.Overlay;

[assembly: ExportRenderer(typeof(SellPhotoListing), typeof(SellPhotoListingDroidRenderer))]
namespace FalconAndroid.UI.MainView.Overlay
{
    public class SellPhotoListingDroidRenderer : ViewRenderer<SellPhotoListing, Android.Views.View>
    {
        /// <summary>
        /// Only passes the Android context to the base renderer; no native view or drawing is
        /// customized here.
        /// </summary>
        public SellPhotoListingDroidRenderer(Context context) : base(context)
        {

        }
    }
}
