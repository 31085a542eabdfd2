/*
 * Xamarin.Forms renderer that backs the shared CameraPreview element with an AndroidCameraPreview
 * on Android. It creates the native view once, forwards Aspect, Flashlight and CaptureActive
 * changes to it, and relays its frame results to the element's FireNewFrameResult. Disposal stops
 * the camera.
 */
using System.ComponentModel;

using Android.Content;

using FalconUI.Camera;
using FalconAndroid.CameraControl;

using NLog;
using Garsania.UI.Platform;
using Garsania.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(FalconUI.Camera.CameraPreview), typeof(FalconAndroid.CameraControl.CameraPreviewRenderer))]
namespace FalconAndroid.CameraControl
{
	public class CameraPreviewRenderer : ViewRenderer<CameraPreview, AndroidCameraPreview>
    {
        static Logger Log = LogManager.GetCurrentClassLogger();

        AndroidCameraPreview cameraPreview;

        public CameraPreviewRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<CameraPreview> e)
		{
			base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Unhooks from the native view before the element is replaced, so frame results
                // stop reaching the old element.
                cameraPreview.NewFrameResult -= OnCameraPreviewNewFrameResult;
            }

            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    // Created once per renderer from the element's camera choice and capture flag;
                    // later elements reuse it.
                    cameraPreview = new AndroidCameraPreview(Context, e.NewElement.Camera, e.NewElement.CaptureActive);

                    SetNativeControl(cameraPreview);
                }

                // The old element was unhooked above, so only one subscription is live at a time.
                cameraPreview.NewFrameResult += OnCameraPreviewNewFrameResult;
            }
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// Property changes can arrive before the native view exists or after the element is
			// gone; both cases are ignored.
			if (Element == null || Control == null) { return; }

			if (e.PropertyName == CameraPreview.AspectProperty.PropertyName)
			{
				Control.Aspect = Element.Aspect;
			}
			else if (e.PropertyName == CameraPreview.FlashlightProperty.PropertyName)
            {
                Control.Flashlight = Element.Flashlight;
            }
            else if (e.PropertyName == CameraPreview.CaptureActiveProperty.PropertyName)
            {
                Control.OnCaptureActiveChanged(Element.CaptureActive);
            }
		}

        private void OnCameraPreviewNewFrameResult(object sender, NewFrameResultEventArgs e)
        {
            Element.FireNewFrameResult(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Control.StopCamera();
            }

            base.Dispose(disposing);
        }
    }
}
