/*
 * Shows the camera preview for card scanning inside one SurfaceView child and feeds its frames to
 * processing. The camera opens once the surface exists, permission is held and capture is active.
 * It is released when the surface goes away, the view is hidden, capture stops or the view is
 * disposed. StartCamera picks an NV21 preview size near 640 pixels, sets focus and rotation, and
 * queues two reusable frame buffers. Each frame goes through FrameProcessingThread, its result is
 * raised as NewFrameResult, and the buffer is re-queued. OnMeasure and OnLayout center the surface
 * to fill or fit the view.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Hardware;
using Android.Runtime;
using Android.Views;

using Android.Graphics;

using FalconUI.Camera;

using Garsania.Utils;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ApxLabs.FastAndroidCamera;
using Garsania.UI.Platform;
using Garsania;

using NLog;
using Garsania.Android.Platform;
using Google.Android.Material.Snackbar;

namespace FalconAndroid.CameraControl
{
    public sealed class AndroidCameraPreview : ViewGroup, ISurfaceHolderCallback, INonMarshalingPreviewCallback
    {
        private readonly SurfaceView surfaceView;

        /// <summary>
        /// Created just before the camera is opened and cleared only by StopCamera.
        /// </summary>
        private FrameProcessingThread frameProcessingThread;

        private ISurfaceHolder holder;
        /// <summary>
        /// Preview size chosen in StartCamera. It sizes the callback buffers, drives OnMeasure and
        /// OnLayout, and gives the frame dimensions. It is null until a camera starts and keeps its
        /// last value after StopCamera.
        /// </summary>
        private Camera.Size previewSize;
        /// <summary>
        /// True when the display rotation is 90 or 180 degrees, false for 0 and 270. It decides
        /// which preview side maps to view width in OnMeasure and OnLayout.
        /// </summary>
        private bool previewRotated;
        private IWindowManager windowManager;

        private FalconUI.Camera.CameraOptions cameraOptions;
        private bool hasPermission;
        /// <summary>
        /// Mirrors the capture-active flag; StartCamera does nothing while it is false.
        /// </summary>
        private bool shouldRun = true;

        static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Counter shared by all instances, so each preview gets a distinct id for the layout log.
        /// </summary>
        private static int totalInstances = 0;
        int instanceId;
        /// <summary>
        /// Callback buffers currently queued with the camera: raised when a buffer is added or
        /// returned, lowered when a frame arrives. Only the layout log reads it.
        /// </summary>
        int freeBufferCount;

        /// <summary>
        /// Target edge length, in pixels, that GetClosestPreviewSize measures each supported size
        /// against.
        /// </summary>
        public const int TARGET_PREVIEW_SIZE = 640;

        /// <summary>
        /// Limits the permission prompt to once per instance. After a denial, later calls start the
        /// camera only if the permission has since been granted.
        /// </summary>
        bool permissionRequested;

        public event EventHandler<FalconUI.Camera.NewFrameResultEventArgs> NewFrameResult;

        public Camera CameraPreview { get; private set; }

        public AndroidCameraPreview(Context context, FalconUI.Camera.CameraOptions options, bool captureActive) : base(context)
        {
            // Post-increment, so the first instance gets id 0.
            instanceId = totalInstances++;
            cameraOptions = options;
            shouldRun = captureActive;

            var device = XLabs.Platform.Device.AndroidDevice.CurrentDevice;
            // Sets a global flag, read by StartCamera, that turns the preview an extra 180 degrees
            // for two specific device names. Every new instance recomputes it.
            FalconEye.CortexSettings.CameraDisplayFlip = device.Name.Equals("Nexus 5X") || device.Name.Equals("App Runtime for Chrome Dev");

            surfaceView = new SurfaceView(context);
            AddView(surfaceView);
            holder = surfaceView.Holder;
            // Registering the callback makes SurfaceCreated run once the surface exists, which is
            // where the camera is first created.
            holder.AddCallback(this);

            windowManager = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
        }


        /// <summary>
        /// Starts the camera if permission is already held. Otherwise it requests camera and
        /// flashlight permissions once, starts the camera from the success callback and shows a
        /// snackbar on denial.
        /// </summary>
        private void CreateCamera()
        {
            var androidPermission = new Garsania.Android.Platform.Permission();
            if (androidPermission.CanDo(Garsania.UI.Platform.Permissions.Camera))
            {
                hasPermission = true;
                StartCamera();
            }
            else
            {
                if (!permissionRequested)
                {
                    permissionRequested = true;
                    var permissionsNeeded = new Garsania.UI.Platform.Permissions[] { Garsania.UI.Platform.Permissions.Camera, Garsania.UI.Platform.Permissions.Flashlight };
                    androidPermission.RequestPermission(
                        permissionsNeeded,
                        "Camera access is required to scan cards.",
                        success: () =>
                        {
                            hasPermission = true;
                            StartCamera();
                        },
                        denied: () =>
                        {
                            var activity = Garsania.Android.Platform.GarsaniaMainActivity.Instance;
                            // Anchors the snackbar to the activity's content view.
                            Snackbar.Make(activity.FindViewById(Android.Resource.Id.Content), "Unable to scan cards without camera access.", Snackbar.LengthLong).Show();
                        });
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the camera only on explicit disposal; the finalizer path goes straight
                // to the base class.
                StopCamera();
            }

            base.Dispose(disposing);
        }

        public void StartCamera()
        {
            // Both gates must pass: permission granted and capture active. If either is false the
            // camera stays closed and nothing is logged.
            if (!hasPermission) { return; }
            if (!shouldRun) { return; }

            // Already running: the camera is kept, the holder is attached again and the stored
            // flashlight state is re-applied instead of opening a second camera.
            if (CameraPreview != null)
            {
                Logging.ReportError(Log, "Call to StartCamera when AndroidCamera is already running!");

                // Just re-obtain the preview display in case we left and reentered...
                try
                {
                    CameraPreview.SetPreviewDisplay(holder);
                    // Self-assignment runs the setter with a camera open, pushing the stored mode
                    // into the camera parameters.
                    Flashlight = Flashlight;
                }
                catch (Exception ex)
                {
                    Logging.ReportError(Log, ex, "Failed to adjust settings on second call to StartCamera!");
                }

                return;
            }

            // Reached when a frame processor exists but no camera is open, as after a failed
            // Camera.Open below. Until StopCamera clears it, every call returns here.
            if (frameProcessingThread != null)
            {
                Logging.ReportError(Log, $"AndroidCameraPreview attempting to re-intialize frameProcessingThread!");
                return;
            }

            frameProcessingThread = new FrameProcessingThread(this);

            // Create a new android camera
            try
            {
                // Passes camera id 1 for Front and 0 for Rear. An exception leaves CameraPreview
                // null and returns.
                CameraPreview = Camera.Open(cameraOptions == FalconUI.Camera.CameraOptions.Front ? 1 : 0);
            }
            catch (Exception ex)
            {
                Logging.ReportError(Log, ex, "Exception opening camera!");
                return;
            }

            try
            {
                // Describe how the camera is oriented so that the preview draws correctly for various orientations
                if ((windowManager.DefaultDisplay.Rotation == SurfaceOrientation.Rotation0) || (windowManager.DefaultDisplay.Rotation == SurfaceOrientation.Rotation270))
                {
                    previewRotated = false;
                }
                else
                {
                    previewRotated = true;
                }

                Camera.Parameters cameraParameters = CameraPreview.GetParameters();

                var supportedPreviewSizes = cameraParameters.SupportedPreviewSizes;
                // Example: given 640x480 (delta 0+160 = 160) and 800x600 (delta 160+40 = 200),
                // 640x480 is chosen.
                previewSize = GetClosestPreviewSize(supportedPreviewSizes, TARGET_PREVIEW_SIZE);
                // NV21 is a YUV 4:2:0 semi-planar layout, matching the Yuv420SP format
                // FrameProcessingThread declares to the processor. It also sets the bits per pixel
                // used for the buffer size below.
                cameraParameters.PreviewFormat = ImageFormatType.Nv21;
                cameraParameters.SetPreviewSize(previewSize.Width, previewSize.Height);




                // Takes the first supported focus mode in this order: continuous picture,
                // continuous video, auto, fixed. If none is listed the camera's default stays.
                var supportedFocusModes = cameraParameters.SupportedFocusModes;
                // Support a few focus types if they exist
                if (supportedFocusModes.Contains(Camera.Parameters.FocusModeContinuousPicture))
                {
                    cameraParameters.FocusMode = Camera.Parameters.FocusModeContinuousPicture;
                }
                else if (supportedFocusModes.Contains(Camera.Parameters.FocusModeContinuousVideo))
                {
                    cameraParameters.FocusMode = Camera.Parameters.FocusModeContinuousVideo;
                }
                else if (supportedFocusModes.Contains(Camera.Parameters.FocusModeAuto))
                {
                    cameraParameters.FocusMode = Camera.Parameters.FocusModeAuto;
                }
                else if (supportedFocusModes.Contains(Camera.Parameters.FocusModeFixed))
                {
                    cameraParameters.FocusMode = Camera.Parameters.FocusModeFixed;
                }
                // Parameters are applied as one block. The preview size must be in place before
                // the buffers below are sized and the preview starts.
                CameraPreview.SetParameters(cameraParameters);

                // Preview size is now known, so measurement and layout can size the surface to it.
                RequestLayout();
                // Compute the rotation of the device away from its original orientation
                int degreesToRotate = 0;
                // Maps display rotation to preview rotation: 0 to 90, 90 to 0, 180 to 270 and 270
                // to 180 degrees. Any other value leaves 0.
                switch (windowManager.DefaultDisplay.Rotation)
                {
                    case SurfaceOrientation.Rotation0:
                        degreesToRotate = 90;
                        break;
                    case SurfaceOrientation.Rotation90:
                        degreesToRotate = 0;
                        break;
                    case SurfaceOrientation.Rotation270:
                        degreesToRotate = 180;
                        break;
                    case SurfaceOrientation.Rotation180:
                        degreesToRotate = 270;
                        break;
                    default:
                        break;
                }

                if (FalconEye.CortexSettings.CameraDisplayFlip)
                {
                    // Example: with the flip set, 90 becomes 270 and 270 becomes 90 (450 mod 360).
                    degreesToRotate = (degreesToRotate + 180) % 360;
                }

                CameraPreview.SetDisplayOrientation(degreesToRotate);

                int bytesPerBuffer = previewSize.Width * previewSize.Height;
                // Example: 640x480 in NV21 at 12 bits per pixel gives 307200 * 12 / 8 = 460800
                // bytes. Multiplying before dividing keeps the fractional bytes per pixel.
                bytesPerBuffer = bytesPerBuffer * ImageFormat.GetBitsPerPixel(cameraParameters.PreviewFormat) / 8;

                // Add 2 buffers
                int bufferCount = 2;
                // Two buffers let the camera fill one while the other is processed. Each goes back
                // to the camera through FireMatBufferDone.
                for (uint i = 0; i < bufferCount; ++i)
                {
                    using (var buffer = new FastJavaByteArray(bytesPerBuffer))
                    {
                        CameraPreview.AddCallbackBuffer(buffer);
                    }
                    ++freeBufferCount;
                }

                // Callback and buffers are set before StartPreview, so the first frames have
                // somewhere to land. The flashlight is re-applied afterwards because its setter
                // reads fresh parameters from the open camera.
                CameraPreview.SetNonMarshalingPreviewCallback(this);
                CameraPreview.SetPreviewDisplay(holder);
                CameraPreview.StartPreview();
                Flashlight = Flashlight;

                RequestLayout();
            }
            catch (Exception ex)
            {
                Logging.ReportError(Log, ex, "General exception during camera startup.");
                // Releases the half-started camera, so a later StartCamera opens it afresh.
                StopCamera();
            }
        }

        /// <summary>
        /// Can be called repeatedly or with no camera open: each step is null-conditional and
        /// failures are only logged.
        /// </summary>
        public void StopCamera()
        {
            try
            {
                CameraPreview?.CancelAutoFocus();
                CameraPreview?.StopPreview();
                CameraPreview?.SetPreviewCallback(null);
                CameraPreview?.Release();
            }
            catch (Exception ex)
            {
                Logging.ReportError(Log, ex, "Exception in CleanupCameraProcessing");
            }
            finally
            {
                // Runs even if release throws, so the next StartCamera opens a fresh camera and
                // frame processor.
                frameProcessingThread = null;
                CameraPreview = null;
            }
        }

        /// <summary>
        /// Last requested flashlight mode, kept even while the camera is closed or has no torch.
        /// </summary>
        FlashlightOptions _flashlight;

        public FlashlightOptions Flashlight
        {
            get { return _flashlight; }
            set
            {
                // With no camera open the value is only stored; StartCamera applies it.
                if (CameraPreview == null) { _flashlight = value; return; }

                // Works on the camera's current parameters, so the settings made in StartCamera
                // are kept.
                Camera.Parameters cameraParameters = CameraPreview.GetParameters();

                var flashModes = cameraParameters.SupportedFlashModes;

                // A camera reporting no flash modes is treated as an empty list, which leaves
                // newMode empty.
                if (flashModes == null) { flashModes = new List<string>(); }

                // Empty means no change. Only a camera listing torch support gets its flash mode
                // set, to off or torch.
                string newMode = string.Empty;

                // Torch is only supported mode we really need
                if (flashModes.Contains(Camera.Parameters.FlashModeTorch))
                {
                    if (value == FlashlightOptions.LightOff)
                    {
                        newMode = Camera.Parameters.FlashModeOff;
                    }
                    else if (value == FlashlightOptions.LightOn)
                    {
                        newMode = Camera.Parameters.FlashModeTorch;
                    }
                }

                if (!string.IsNullOrEmpty(newMode))
                {
                    cameraParameters.FlashMode = newMode;
                    CameraPreview.SetParameters(cameraParameters);
                }

                // Stored whether or not the camera took a mode, so a later start re-applies it.
                _flashlight = value;
            }
        }

        CameraAspect _Aspect;

        public CameraAspect Aspect
        {
            get { return _Aspect; }
            set
            {
                // Relayout happens only on a real change; OnLayout reads Aspect to choose fill or
                // fit.
                if (value != _Aspect)
                {
                    _Aspect = value;
                    RequestLayout();
                }
            }
        }

        /// <summary>
        /// Called when the capture-active flag changes: true starts the camera, still subject to
        /// permission, and false stops it.
        /// </summary>
        public void OnCaptureActiveChanged(bool captureActive)
        {
            shouldRun = captureActive;

            if (shouldRun)
            {
                StartCamera();
            }
            else
            {
                StopCamera();
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // We purposely disregard child measurements because act as a
            // wrapper to a SurfaceView that centers the camera preview instead
            // of stretching it.
            var width = ResolveSize(SuggestedMinimumWidth, widthMeasureSpec);
            var height = ResolveSize(SuggestedMinimumHeight, heightMeasureSpec);

            if (previewSize != null)
            {
                // A rotated preview reports its height as desired width and its width as desired
                // height; ResolveSize still obeys the parent's measure spec.
                if (previewRotated)
                {
                    width = ResolveSize(previewSize.Height, widthMeasureSpec);
                    height = ResolveSize(previewSize.Width, heightMeasureSpec);
                }
                else
                {
                    width = ResolveSize(previewSize.Width, widthMeasureSpec);
                    height = ResolveSize(previewSize.Height, heightMeasureSpec);
                }
            }
            SetMeasuredDimension(width, height);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            Log.Debug($"OnLayout Android camera preview #{instanceId}: View size = [{l}-{r}, {b}-{t}: ({r - l}, {b - t})], Preview size = ({previewSize?.Width}, {previewSize?.Height}), Changed = {changed} with {freeBufferCount} free buffers");

            var width = r - l;
            var height = b - t;

            var computedWidth = width;
            var computedHeight = height;
            // Unrotated, the preview's sides are swapped so computedWidth is its height; rotated,
            // they are used as they are.
            if (previewSize != null)
            {
                if (previewRotated)
                {
                    computedWidth = previewSize.Width;
                    computedHeight = previewSize.Height;
                }
                else
                {
                    computedWidth = previewSize.Height;
                    computedHeight = previewSize.Width;
                }
            }

            // Cross-multiplied aspect comparison with no division: true when the view is
            // proportionally wider than the preview.
            bool resizeToFill = width * computedHeight > height * computedWidth;
            // ResizeToFill inverts the comparison unless the preview is square.
            if (Aspect == CameraAspect.ResizeToFill && computedHeight != computedWidth)
            {
                resizeToFill = !resizeToFill;
            }
            // A rotated preview inverts it once more.
            if (previewRotated)
            {
                resizeToFill = !resizeToFill;
            }

            // Example: a 1080x1920 view with an unrotated 640x480 preview gives computed 480x640.
            // 1080*640 = 691200 is not above 1920*480 = 921600, so false, which ResizeToFill turns
            // to true. finalWidth = 480*1920/640 = 1440, so the surface spans -180 to 1260 and
            // extends past both sides.
            if (resizeToFill)
            {
                // If we want to fill the screen, we'll make our computed width our actual width, then center ourselves around the screen horizontally
                int finalWidth = (computedHeight != 0) ? computedWidth * height / computedHeight : computedWidth;
                // The surface is centered horizontally at full view height. A zero computed height
                // keeps the computed width rather than dividing by zero.
                surfaceView.Layout((width - finalWidth) / 2, 0, (width + finalWidth) / 2, height);

                Log.Debug($"Snapping to width: {(width - finalWidth) / 2}, {0}, {(width + finalWidth) / 2}, {height}");
            }
            else
            {
                // If we want to fit the height, we'll make our computed height our actual height, then center ourselves around the screen vertically
                int finalHeight = (computedWidth != 0) ? computedHeight * width / computedWidth : computedHeight;
                // Height is scaled to keep the preview's proportions across the full view width,
                // centered vertically. A zero computed width falls back to the computed height.
                surfaceView.Layout(0, (height - finalHeight) / 2, width, (height + finalHeight) / 2);

                Log.Debug($"Snapping to height: {0}, {(height - finalHeight) / 2}, {width}, {(height + finalHeight) / 2}");
            }
        }

        protected override void OnVisibilityChanged(Android.Views.View view, ViewStates visibility)
        {
            base.OnVisibilityChanged(view, visibility);
            // Any state other than visible, or inactive capture, stops the camera, so it stays
            // released while the view is hidden.
            if (visibility == ViewStates.Visible && shouldRun)
            {
                StartCamera();
            }
            else
            {
                StopCamera();
            }
        }
        #region ISurfaceHolderCallback

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // Keeps the newest holder so StartCamera attaches the preview to the live surface.
            this.holder = holder;
            try
            {
                // Camera creation waits for the surface; the permission check and request happen
                // inside.
                CreateCamera();
            }
            catch (Exception ex)
            {
                Logging.ReportError(Log, ex, "Error creating camera");
            }
        }

        /// <summary>
        /// The camera is released when its surface goes away; a new surface starts it again through
        /// SurfaceCreated.
        /// </summary>
        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            StopCamera();
        }

        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height)
        {
            // Only the holder is refreshed; size or format changes do not reconfigure the camera.
            this.holder = holder;
        }


        #endregion

        /// <summary>
        /// Returns the supported size with the smallest summed distance of both sides from
        /// targetSize; a null list gives null.
        /// </summary>
        Camera.Size GetClosestPreviewSize(IList<Camera.Size> sizes, int targetSize)
        {
            if (sizes == null) { return null; }

            double closestDelta = double.MaxValue;
            Camera.Size closestSize = null;

            foreach (var size in sizes)
            {
                Log.Debug($"Camera preview size available: ({size.Width}, {size.Height})");
                var delta = Math.Abs(size.Width - targetSize) + Math.Abs(size.Height - targetSize);
                // Using <= means that among equal deltas, the last listed size wins.
                if (delta <= closestDelta)
                {
                    closestDelta = delta;
                    closestSize = size;
                }
            }

            Log.Debug($"Choosing preview size: ({closestSize.Width}, {closestSize.Height})");

            return closestSize;
        }

        public void OnPreviewFrame(IntPtr data, Camera camera)
        {
            // Zero pointers are ignored and leave the buffer count unchanged.
            if (data != IntPtr.Zero)
            {
                // Wraps the camera-filled buffer for processing; the wrapper is disposed once
                // HandleFrame returns.
                using (var frameBuffer = new FastJavaByteArray(data, true))
                {
                    --freeBufferCount;
                    // Processing runs synchronously here, and HandleFrame ends by handing the
                    // buffer back through FireMatBufferDone.
                    frameProcessingThread.HandleFrame(frameBuffer, previewSize);
                }
            }
        }

        public void FireNewFrameResult(FalconUI.Camera.NewFrameResultEventArgs args)
        {
            // Raised synchronously from frame processing; with no subscribers nothing happens.
            NewFrameResult?.Invoke(this, args);
        }

        public void FireMatBufferDone(FastJavaByteArray buffer)
        {
            // Re-queues the buffer so the camera can fill it again; without this the two buffers
            // would be used up after two frames.
            CameraPreview.AddCallbackBuffer(buffer);
            ++freeBufferCount;
        }
    }
}
