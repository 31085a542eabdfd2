// Stands in for Xamarin.Forms.Platform.Android's renderers on the phone: the base classes the head's renderers
// derive from, ExportRenderer, ElementChangedEventArgs, ToAndroid colours and the image loader.
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>Shows a Forms view with a native view (Control), which fills it. The base renderers here only make the
    /// control that the app's renderers dress; the element's own text and values stay on the element.</summary>
    public class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        global::Android.Views.View IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            if (Element != null) Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            AddView(control);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) => Control?.Layout(0, 0, r - l, b - t);

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null) Element.PropertyChanged -= OnElementPropertyChanged;
            base.Dispose(disposing);
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Widget.ListView(Context));
        }
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            if (e.NewElement != null && Control == null) SetNativeControl(new TextView(Context));
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, AndroidX.AppCompat.Widget.AppCompatEditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (e.NewElement != null && Control == null) SetNativeControl(new AndroidX.AppCompat.Widget.AppCompatEditText(Context));
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, AndroidX.AppCompat.Widget.AppCompatEditText>
    {
        public PickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            if (e.NewElement != null && Control == null) SetNativeControl(new AndroidX.AppCompat.Widget.AppCompatEditText(Context));
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            // This stub makes the WebView but never loads the element's Source, while
            // Xamarin.Forms' WebViewRenderer loads it when the element is set.
            if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Webkit.WebView(Context));
            // The app's Eval runs its script in the page.
            if (e.NewElement != null) ((IWebViewController)e.NewElement).EvalRequested += (s, a) => Control.EvaluateJavascript(a.Script, null);
        }
    }

    public static class ColorExtensions
    {
        /// <summary>Forms' default colour (-1 components) becomes transparent.</summary>
        public static global::Android.Graphics.Color ToAndroid(this Color self) => self.IsDefault
            ? global::Android.Graphics.Color.Transparent
            : new global::Android.Graphics.Color((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
    }

    /// <summary>Loads a UriImageSource over HTTP; null when it cannot be fetched or read.</summary>
    public sealed class ImageLoaderSourceHandler
    {
        static readonly HttpClient http = new HttpClient();

        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
        {
            if (!(imagesource is UriImageSource uri) || uri.Uri == null) return null;
            try
            {
                var bytes = await http.GetByteArrayAsync(uri.Uri, cancelationToken).ConfigureAwait(false);
                return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                return null;
            }
        }
    }
}
