/*
 * Fills list row views from CardAsset data for each card template, and CreateAdapter picks the
 * adapter type for a given template. A static constructor sets up shared state once: the display
 * density, two rounded bar drawables and the icon typeface, all reused by every row and by
 * CardListViewSwipeAdapter. UpdateViewWithCard first sets the fields a template shares, then the
 * template-specific ones. It then disposes the previous set image bitmap and starts an
 * asynchronous load of the new one. Each load is tied to its row by an object stored in the
 * ImageView Tag, so only the latest load for a row updates it.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using FalconDB.ViewModel;
using Garsania.Android.Platform;
using Xamarin.Forms.Platform.Android;

namespace FalconAndroid.CardListViewControl
{
    public static class CardListViewUtils
    {
        /// <summary>
        /// Pixels per density-independent unit, read once. Multiplying a dp value by it gives a
        /// size in pixels.
        /// </summary>
        private static float density;
        private static NLog.Logger Log;
        /// <summary>
        /// Shared by the foil bar view of every row: greyBar marks non-foil cards and foilBar marks
        /// foil ones.
        /// </summary>
        private static PaintDrawable greyBar;
        private static PaintDrawable foilBar;
        private static Typeface fontAwesome;

        /// <summary>
        /// Runs once before first use and reads Application.Context, so it depends on the
        /// application context already existing.
        /// </summary>
        static CardListViewUtils()
        {
            density = Android.App.Application.Context.Resources.DisplayMetrics.Density;
            Log = NLog.LogManager.GetCurrentClassLogger();

            greyBar = new PaintDrawable(Color.Rgb(228, 228, 228));
            // A corner radius of 3 dp, which at density 2.0 is 6 pixels.
            greyBar.SetCornerRadius(density * 3f);

            foilBar = new PaintDrawable();
            foilBar.SetCornerRadius(density * 3f);
            // The shader factory builds the gradient to fit whatever size the drawable is given.
            foilBar.SetShaderFactory(new FoilShader());

            // Loaded from the app assets and used for the glyphs on the swipe buttons and the
            // results button.
            fontAwesome = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fa-solid-900.ttf");
        }

        public static Typeface FontAwesome { get { return fontAwesome; } }

        /// <summary>
        /// MainView gets the swipe adapter, and the set selection and both search result templates
        /// share CardListViewAdapter. Any other template throws.
        /// </summary>
        public static ICleanableListViewAdapter CreateAdapter(Android.App.Activity activity, FalconUI.UI.Controls.CardListView cardListView, ListView parentListView)
        {
            if (cardListView.CardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.MainView)
            {
                return new CardListViewSwipeAdapter(activity, cardListView, parentListView);
            }
            else if ((cardListView.CardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.SetSelectionView) ||
                     (cardListView.CardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.SearchResultsView) || 
                     (cardListView.CardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.SellSearchResultsView))
            {
                return new CardListViewAdapter(activity, cardListView, parentListView);
            }
            else
            {
                throw new NotImplementedException("Unknown CardTemplate type!");
            }
        }

        /// <summary>
        /// Returns early, after logging, when a required view is missing. Any fields and the set
        /// image not yet reached then keep the values from the last card bound to the row. The
        /// content description keeps only letters from the name: MainView and a card named "Ab-c 2"
        /// give "listItemMainViewAbc".
        /// </summary>
        public static void UpdateViewWithCard(View view, CardAsset card, FalconUI.UI.Controls.CardListView.CardTemplate cardTemplateView, Android.App.Activity activity)
        {
            if ((view == null) || (card == null))
            {
                Garsania.Utils.Logging.ReportError(Log, "Unable to update list: null " + (view == null ? "view" : "") + " " + (card == null ? "card" : ""));
                return;
            }

            // Set the view description to match xamarin:Cell.Label so that UI tests can access
            view.ContentDescription = "listItem" + cardTemplateView.ToString() + new string(card.MelrorenName.Where(Char.IsLetter).ToArray());

            // Get the common textViews from the view - all card templates have these two
            TextView textViewTitle = view.FindViewById<TextView>(Resource.Id.listitem_cardtitle_label);
            ImageView cellSetImageView = view.FindViewById<ImageView>(Resource.Id.setimage_imageview);

            if ((textViewTitle == null) || (cellSetImageView == null))
            {
                Garsania.Utils.Logging.ReportError(Log, "Unable to update title/set image in list: null component.");
                return;
            }

            Xamarin.Forms.UriImageSource cellImageSource = null;

            // Handle card template-specific subviews and overall image sizing (MTGSetList is special)
            if ((cardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.MainView) ||
                (cardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.SetSelectionView))
            {
                // Price, rarity and details exist only in the main and set selection layouts.
                TextView textViewPrice = view.FindViewById<TextView>(Resource.Id.listitem_pricevalue_label);
                TextView textViewRarity = view.FindViewById<TextView>(Resource.Id.listitem_rarityvalue_label);
                TextView textViewDetails = view.FindViewById<TextView>(Resource.Id.listitem_details_label);

                if ((textViewPrice == null) || (textViewRarity == null) || (textViewDetails == null))
                {
                    Garsania.Utils.Logging.ReportError(Log, "Unable to update price/rarity/detail in list: null component.");
                    return;
                }

                // (which MTGSetList uses as "Details" & doesn't display isFoil/condition)
                textViewPrice.Text = card.PriceDisplay;
                textViewRarity.Text = card.RarityDisplay;
                // The details label holds DetailDisplay in MainView but the card name in
                // SetSelectionView.
                textViewDetails.Text = ((cardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.MainView) ? card.DetailDisplay : card.MelrorenName);
            }

            // Set the remaining CardTemplate specific views
            if (cardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.MainView)
            {
                TextView tvQuantity = view.FindViewById<TextView>(Resource.Id.listitem_quantityvalue_label);
                View tvFoilBar = view.FindViewById<View>(Resource.Id.listitem_foilbar_view);
                TextView tvCondition = view.FindViewById<TextView>(Resource.Id.listitem_condition_label);

                if ((tvQuantity == null) || (tvFoilBar == null) || (tvCondition == null))
                {
                    Garsania.Utils.Logging.ReportError(Log, "Unable to update main list: null component.");
                    return;
                }

                // Set the card title.....Xamarin.Forms issue: maxLines, shortText/longText properties not working in Android views
                textViewTitle.Text = card.MelrorenName;
                tvQuantity.Text = card.QuantityDisplay;

                if (!(card.IsFoily))
                {
                    // Both branches assign one of the two shared drawables, so a reused row always
                    // gets the bar for its current card.
                    tvFoilBar.SetBackground(greyBar);
                }
                else
                {
                    tvFoilBar.SetBackground(foilBar);
                }

                // Set the card condition
                tvCondition.Text = card.ConditionDisplayCode;
                // The condition text is colored by its ColorHex string, which Android's
                // Color.ParseColor converts.
                tvCondition.SetTextColor(Color.ParseColor(card.Condition.ColorHex));
            }
            else if (cardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.SetSelectionView)
            {
                // Set selection rows show the set name as the title rather than the card name.
                textViewTitle.Text = card.SetName;
            }
            else if ((cardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.SearchResultsView) ||
                     (cardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.SellSearchResultsView))
            {
                TextView tvGameSet = view.FindViewById<TextView>(Resource.Id.listitem_gamesetvalue_label);
                TextView tvResultsButton = view.FindViewById<TextView>(Resource.Id.listitem_resultsbutton_label);

                if ((tvGameSet == null) || (tvResultsButton == null))
                {
                    Garsania.Utils.Logging.ReportError(Log, "Unable to update search results list: null component.");
                    return;
                }

                // Set the card title.....Xamarin.Forms issue: maxLines, shortText/longText properties not working in Android views
                textViewTitle.Text = card.MelrorenName;
                tvGameSet.Text = card.GameNameAndSetName;

                tvResultsButton.SetTypeface(fontAwesome, Android.Graphics.TypefaceStyle.Normal);

                if (cardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.SearchResultsView)
                {
                    // Search results show a plus glyph, while sell search results show a grey
                    // chevron.
                    tvResultsButton.Text = Garsania.UI.Controls.FontAwesomeLabel.FAPlus;
                }
                else
                {
                    tvResultsButton.Text = Garsania.UI.Controls.FontAwesomeLabel.FAChevronRight;
                    tvResultsButton.SetTextColor(Android.Graphics.Color.Gray);
                }
            }
            else
            {
                throw new NotImplementedException("Unknown CardTemplate type!");
            }

            // Now dispose old bitmaps before loading for a new one
            if (cellSetImageView.Drawable != null)
            {
                // The using block also disposes the managed BitmapDrawable wrapper. A drawable
                // that is not a bitmap casts to null and is left alone.
                using (BitmapDrawable bd = cellSetImageView.Drawable as BitmapDrawable)
                {
                    if ((bd != null) && (bd.Bitmap != null))
                    {
                        bd.Bitmap.Dispose();
                    }
                }
            }

            if (cardTemplateView == FalconUI.UI.Controls.CardListView.CardTemplate.SetSelectionView)
            {
                // We need to adjust the imageView size for efficiency sake, but we can't do that
                // in the XAML due to layout constraint issues (it would distort our aspect ratio)
                cellSetImageView.LayoutParameters.Width = (int)(density * card.SetImageLargeListViewWidth);   // 32 & 88
                cellImageSource = card.SetImageLargeUriSource;
            }
            else
            {
                cellImageSource = card.SetImageUriSource;
            }

            // Marks the load this row now waits for; a recycled row gets a new mark.
            Java.Lang.Object imageLoad = new Java.Lang.Object();
            cellSetImageView.Tag = imageLoad;

            if (cellImageSource != null)
            {
                // The load is asynchronous. The continuation runs on the captured UI context, so
                // the ImageView is touched only on that thread. If the row is recycled before the
                // load finishes, the late image of the card bound earlier is dropped.
                new Xamarin.Forms.Platform.Android.ImageLoaderSourceHandler().LoadImageAsync(cellImageSource, activity).ContinueWith(t =>
                {
                    // This compares by reference. A later call for the same row has already
                    // replaced the Tag with a new object, so the earlier load stops here.
                    if (cellSetImageView.Tag != imageLoad)
                    {
                        return;
                    }
                    if (t.IsFaulted)
                    {
                        Garsania.Utils.Logging.ReportError(Log, t.Exception.InnerException, "Unable to load set image.");
                    }

                    // A failed load clears the image, as a card with no set image does.
                    Bitmap bm = t.IsFaulted ? null : t.Result;
                    cellSetImageView.SetImageBitmap(bm);
                    // Releases the managed Bitmap wrapper once the bitmap has been handed to the
                    // view. The null-conditional call skips this for a failed load.
                    bm?.Dispose();
                },
                    System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                // The view is cleared right away, so a reused row does not keep showing the
                // previous card's set image.
                cellSetImageView.SetImageBitmap(null);
            }
        }

        /// <summary>
        /// Supplies the foil bar gradient: five colors running from top to bottom, with stops at
        /// 10%, 30%, 50%, 70% and 90% of the height.
        /// </summary>
        private class FoilShader : ShapeDrawable.ShaderFactory
        {
            public override Shader Resize(int width, int height)
            {
                // Resize receives the drawable's size, so the gradient spans the bar's full
                // height. For a 40 pixel bar, the third color sits at 20 pixels. Above the 0.1
                // stop and below the 0.9 stop, the nearest end color fills the rest.
                return new LinearGradient(0.0f, 0.0f, 0.0f, height, new int[] { Color.Rgb(255, 31, 61), Color.Rgb(255, 195, 0), Color.Rgb(0, 255, 98), Color.Rgb(0, 170, 255), Color.Rgb(179, 0, 255) }, new float[] { 0.1f, 0.3f, 0.5f, 0.7f, 0.9f }, Shader.TileMode.Repeat);
            }
        }
    }
}
