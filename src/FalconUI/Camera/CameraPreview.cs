/*
 * A Xamarin.Forms view that carries the camera fit, flashlight state and capture switch to its
 * platform renderer as bindable properties, and relays frame results to page code through the
 * NewFrameResult event.
 */
using System;
using Xamarin.Forms;

namespace FalconUI.Camera
{
    /// <summary>
    /// The camera view; its platform renderer runs the camera and the recognizer and hands each
    /// result back through FireNewFrameResult.
    /// </summary>
    public class CameraPreview : View
    {
        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(CameraAspect), typeof(CameraPreview), CameraAspect.ResizeToFill);

        public static readonly BindableProperty FlashlightProperty =
            BindableProperty.Create(nameof(Flashlight), typeof(FlashlightOptions), typeof(CameraPreview), FlashlightOptions.LightOff);

        /// <summary>
        /// CaptureActive starts true, so it stays on until a binding or setter turns it off.
        /// </summary>
        public static readonly BindableProperty CaptureActiveProperty =
            BindableProperty.Create(nameof(CaptureActive), typeof(bool), typeof(CameraPreview), true);

        public event EventHandler<NewFrameResultEventArgs> NewFrameResult;

        /// <summary>
        /// Camera is a plain property rather than a bindable one, so setting it raises no
        /// property-changed notification and it cannot be bound.
        /// </summary>
        public CameraOptions Camera { get; set; }

        public CameraAspect Aspect
        {
            get => (CameraAspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public FlashlightOptions Flashlight
        {
            get => (FlashlightOptions)GetValue(FlashlightProperty);
            set => SetValue(FlashlightProperty, value);
        }

        public bool CaptureActive
        {
            get => (bool)GetValue(CaptureActiveProperty);
            set => SetValue(CaptureActiveProperty, value);
        }

        public void FireNewFrameResult(NewFrameResultEventArgs args)
        {
            // With no subscribers the result is dropped; handlers run on whichever thread calls
            // this method.
            NewFrameResult?.Invoke(this, args);
        }
    }
}
