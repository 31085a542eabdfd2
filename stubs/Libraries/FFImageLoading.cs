// Stands in for FFImageLoading (no registry serves it here): CachedImage, which loads its Source
// (an HTTP GET for a Uri, the file for a file, the stream for a stream) and reports Success or Error
// on the main thread. Its Android part (CachedImageRenderer, transformations) belongs to the phone
// stand-in (stubs/Android).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public interface ITransformation { }
}

namespace FFImageLoading.Forms
{
    public class CachedImageEvents
    {
        public class ErrorEventArgs : EventArgs { }
        public class SuccessEventArgs : EventArgs { }
    }

    public class CachedImage : View
    {
        static readonly HttpClient http = new HttpClient();

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource),
            typeof(CachedImage), propertyChanged: (bindable, oldValue, newValue) => ((CachedImage)bindable).ReloadImage());

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Aspect, DownsampleWidth, CacheDuration and Transformations are only stored in this stub;
        /// FFImageLoading uses them to size, cache and transform the loaded image.
        /// </summary>
        public Aspect Aspect { get; set; }
        public double DownsampleWidth { get; set; }
        public TimeSpan? CacheDuration { get; set; }
        public List<ITransformation> Transformations { get; set; }
        public ICommand SuccessCommand { get; set; }

        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;
        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;

        int load;

        /// <summary>Loads Source again; only the latest load reports.</summary>
        public void ReloadImage()
        {
            var id = Interlocked.Increment(ref load);
            var source = Source;
            if (source != null)
                Task.Run(() => Load(source, id));
        }

        async Task Load(ImageSource source, int id)
        {
            bool loaded;
            try
            {
                switch (source)
                {
                    case UriImageSource uri:
                        using (var response = await http.GetAsync(uri.Uri))
                            loaded = response.IsSuccessStatusCode;
                        break;
                    case FileImageSource file:
                        loaded = File.Exists(file.File);
                        break;
                    case StreamImageSource stream:
                        using (var s = await stream.Stream(CancellationToken.None))
                            loaded = s != null;
                        break;
                    default:
                        loaded = false;
                        break;
                }
            }
            catch (Exception)
            {
                loaded = false;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                if (id != load)
                    return;
                if (!loaded)
                {
                    Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs());
                    return;
                }
                Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs());
                if (SuccessCommand?.CanExecute(null) == true)
                    SuccessCommand.Execute(null);
            });
        }
    }
}
