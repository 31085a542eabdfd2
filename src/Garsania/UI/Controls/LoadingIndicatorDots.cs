using System;
using NControl.Abstractions;
using Xamarin.Forms;

namespace Garsania.UI.Controls
{
    /// <summary>
    /// Three dots in a row, one lit at a time, moving on every interval while animating; nothing
    /// is drawn while stopped.
    /// </summary>
    public class LoadingIndicatorDots : NControlView
    {
        const int DOT_COUNT = 3;

        int litDot;
        int animationRun;
        bool animating;

        public Color DotColor { get; set; } = Color.Gray;

        public LoadingIndicatorDots()
        {
            DrawingFunction = (canvas, rect) =>
            {
                if (!animating)
                    return;
                // Dots sit at a quarter, half and three quarters of the width, centred vertically.
                double diameter = Math.Min(rect.Width / 5, rect.Height);
                for (int i = 0; i < DOT_COUNT; i++)
                {
                    var color = new NGraphics.Color(DotColor.R, DotColor.G, DotColor.B, i == litDot ? DotColor.A : DotColor.A * 0.3);
                    var dotRect = new NGraphics.Rect(rect.X + rect.Width * (i + 1) / 4 - diameter / 2, rect.Y + (rect.Height - diameter) / 2, diameter, diameter);
                    canvas.DrawEllipse(dotRect, null, new NGraphics.SolidBrush(color));
                }
            };
        }

        /// <summary>
        /// Moves the lit dot every intervalMs; a later Start or Stop ends this run's timer.
        /// </summary>
        public void StartAnimation(int intervalMs)
        {
            int run = ++animationRun;
            animating = true;
            Invalidate();
            Device.StartTimer(TimeSpan.FromMilliseconds(intervalMs), () =>
            {
                if (run != animationRun)
                    return false;
                litDot = (litDot + 1) % DOT_COUNT;
                Invalidate();
                return true;
            });
        }

        public void StopAnimation()
        {
            animationRun++;
            animating = false;
            Invalidate();
        }
    }
}
