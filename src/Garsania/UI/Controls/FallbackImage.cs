/*
 * Shows the first of an ordered list of image sources and, each time the cached image reports a
 * load error, moves to the next one until the list runs out. The current index is shared between
 * the reset that runs when the list property changes and the error handler. Cropped sources also
 * install a crop transformation before loading, while plain sources clear it.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using FFImageLoading.Work;
using Garsania.UI.Platform;
using Xamarin.Forms;

namespace Garsania.UI.Controls
{
    public class FallbackImage : CachedImage
    {
        /// <summary>
        /// Assigning a new list fires the change callback, which restarts from the first entry;
        /// adding to or removing from the same list object does not.
        /// </summary>
        public static BindableProperty ImageSourcesProperty =
            BindableProperty.Create("ImageSources", typeof(IList<ImageSource>),
                typeof(FallbackImage), defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => ((FallbackImage)bindable).ResetImageSources());

        public IList<ImageSource> ImageSources
        {
            get { return (IList<ImageSource>) GetValue(ImageSourcesProperty); }
            set { SetValue(ImageSourcesProperty, value); }
        }

        public FallbackImage()
        {
            Error += HandleImageLoadingError;
        }

        private void ResetImageSources()
        {
            // Clearing Source first means a null or empty list leaves the control blank instead of
            // showing the previous picture.
            Source = null;
            // Resetting the index makes later errors walk the new list from its start.
            _currentImageFallbackSource = 0;
            if (ImageSources != null && ImageSources.Count > 0)
            {
                LoadImageSource(ImageSources[0]);
            }
        }

        private int _currentImageFallbackSource;

        private void HandleImageLoadingError(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            // Advances only while a further entry exists; e.g. with three sources at index 2, 3 >
            // 3 is false, so nothing more is loaded after the last one fails.
            if (ImageSources != null && ImageSources.Count > _currentImageFallbackSource + 1)
            {
                _currentImageFallbackSource++;
                LoadImageSource(ImageSources[_currentImageFallbackSource]);
            }
        }

        private void LoadImageSource(ImageSource source)
        {
            if (source is CroppedImageSource)
            {
                CroppedImageSource croppedImageSource = (CroppedImageSource)source;
                // Each cropped load gets its own transformation instance from the dependency
                // service, so images with different crops do not share percentages.
                ICropPercentTransformation transformation = DependencyService.Get<ICropPercentTransformation>(DependencyFetchTarget.NewInstance);
                transformation.LeftPercent = croppedImageSource.LeftPercent;
                transformation.TopPercent = croppedImageSource.TopPercent;
                transformation.RightPercent = croppedImageSource.RightPercent;
                transformation.BottomPercent = croppedImageSource.BottomPercent;
                // A list holding only this crop replaces any transformations set earlier.
                Transformations = new List<ITransformation>() { transformation };
                Source = croppedImageSource.Uri;
                ReloadImage();
            }
            else
            {
                // Clearing here stops a crop from an earlier cropped source being applied to a
                // plain one.
                Transformations = null;
                Source = source;
                ReloadImage();
            }
        }
    }
}
