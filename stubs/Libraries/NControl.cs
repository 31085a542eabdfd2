// Stands in for NControl (no registry serves it here): NControlView, a view drawn through NGraphics
// that takes touches. Its Android renderer belongs to the phone stand-in (stubs/Android).
using System;
using System.Collections.Generic;
using NGraphics;
using Xamarin.Forms;

namespace NControl.Abstractions
{
    public class NControlView : ContentView
    {
        /// <summary>Pixels per unit; the platform sets it. Drawing rects are in pixels.</summary>
        public static double Density { get; set; } = 1.0;

        public Action<ICanvas, NGraphics.Rect> DrawingFunction { get; set; }

        /// <summary>What the last draw drew.</summary>
        public RecordingCanvas Drawing { get; private set; }

        public virtual void Draw(ICanvas canvas, NGraphics.Rect rect) => DrawingFunction?.Invoke(canvas, rect);

        /// <summary>Redraws the view over its bounds; a view with no size yet has nothing to draw.</summary>
        public void Invalidate()
        {
            if (Width <= 0 || Height <= 0)
                return;
            var canvas = new RecordingCanvas();
            Draw(canvas, new NGraphics.Rect(0, 0, Width * Density, Height * Density));
            Drawing = canvas;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            Invalidate();
        }

        public virtual bool TouchesBegan(IEnumerable<NGraphics.Point> points) => false;
        public virtual bool TouchesCancelled(IEnumerable<NGraphics.Point> points) => false;
        public virtual bool TouchesEnded(IEnumerable<NGraphics.Point> points) => false;
    }
}
