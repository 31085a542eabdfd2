/*
 * Draws a transparent overlay above a camera preview: an optional aiming reticle, a box for each
 * match in the latest frame result and a green box for each newly found card. NewFrameResult
 * stores the data and invalidates the view. Draw then computes scale, transposeX and transposeY,
 * which DrawBox reads, so boxes must be drawn after that step in the same pass. Setting
 * CameraPaused replaces everything with a dark fill.
 */
using System;
using System.Collections.Generic;
using FalconEye;
using FalconUI.UI.Controls;
using FalconUI.Utils;
using NControl.Abstractions;
using NGraphics;
using Xamarin.Forms;

using CGRect = NGraphics.Rect;
using CVPoint = FalconEye.CvPoint;
using CColor = NGraphics.Color;
using FalconUI.Camera;
using Android.App;

namespace FalconUI.UI.Controls
{
    public class RectangleOverlay : NControlView
    {
        /// <summary>
        /// Line width is the display density factor, read once; all stroke widths are multiples of
        /// it.
        /// </summary>
        private static double lineWidth = Android.App.Application.Context.Resources.DisplayMetrics.Density;

        public static readonly BindableProperty CameraAspectProperty = BindableProperty.Create(
          propertyName: "CameraAspect",
          returnType: typeof(CameraAspect),
          declaringType: typeof(RectangleOverlay),
          defaultValue: CameraAspect.ResizeToFill);

        /// <summary>
        /// Replaced together by NewFrameResult; until its first call frameResult is null and only
        /// the reticle is drawn.
        /// </summary>
        private FrameResult frameResult;
        private List<ScanBucket> foundCards;
        /// <summary>
        /// Set by Draw before any DrawBox call; the int cast truncates toward zero.
        /// </summary>
        private int transposeX;
        private int transposeY;

        private bool cameraPaused;

        public bool CameraPaused
        {
            get
            {
                return this.cameraPaused;
            }
            set
            {
                // Only a real change triggers a redraw.
                if (this.cameraPaused != value)
                {
                    this.cameraPaused = value;
                    this.Invalidate();
                }
            }
        }

        private double scale = 1.0;

        public RectangleOverlay()
        {
            this.BackgroundColor = Xamarin.Forms.Color.Transparent;
            // Lets touches pass through to the views beneath.
            this.InputTransparent = true;
        }

        public CameraAspect CameraAspect
        {
            get
            {
                return (CameraAspect)GetValue(CameraAspectProperty);
            }
            set
            {
                SetValue(CameraAspectProperty, value);
            }
        }

        public void NewFrameResult(NewFrameResultEventArgs args)
        {
            this.frameResult = args.FrameResult;
            this.foundCards = args.NewCardsFound;
            this.Invalidate();
        }

        public override void Draw(NGraphics.ICanvas canvas, CGRect rect)
        {
            base.Draw(canvas, rect);

            // The early return hides the reticle and all boxes while paused.
            if (this.CameraPaused)
            {
                this.DrawPauseOverlay(canvas, rect);
                return;
            }

            // Drawn before the null check, so the reticle appears even before any frame arrives.
            if (Settings.ShowAimingReticle)
            {
                DrawCardReticle(canvas, rect);
            }

            if (frameResult == null)
            {
                return;
            }

            // Fit scales by height and centers horizontally; fill scales by width and centers
            // vertically. A 960x1600 view and a 480x640 frame in fill mode give scale 960/480 = 2
            // and transposeY (1600 - 1280) * 0.5 = 160.
            if (this.CameraAspect == CameraAspect.ResizeToFit)
            {
                scale = rect.Height / frameResult.FrameHeight;
                transposeX = (int)((rect.Width - scale * frameResult.FrameWidth) * 0.5);
                transposeY = 0;
            }
            else
            {
                scale = rect.Width / frameResult.FrameWidth;
                transposeX = 0;
                transposeY = (int)((rect.Height - scale * frameResult.FrameHeight) * 0.5);
            }

            // Matches with a nonzero ClosestCardId are drawn blue at double width; the rest are
            // thin and dark gray.
            if (frameResult.MatchesCount > 0)
            {
                foreach (ScanMatch match in frameResult.Matches)
                {
                    NGraphics.Color currentColor = Colors.DarkGray;
                    int currentWidth = 1;
                    if (match.ClosestCardId != 0)
                    {
                        currentColor = Colors.Blue;
                        currentWidth = 2;
                    }
                    this.DrawBox(canvas, match.SourceBox, currentColor, RectangleOverlay.lineWidth * currentWidth);
                }
            }

            // Drawn after the matches, so green boxes lie over any match box at the same place.
            if (foundCards != null)
            {
                foreach (ScanBucket card in foundCards)
                {
                    ScanMatch bestGuess = card.getBestGuess();
                    this.DrawBox(canvas, bestGuess.SourceBox, Colors.Green, RectangleOverlay.lineWidth * 2);
                }
            }
        }

        /// <summary>
        /// Draws the closed outline 0-1-2-3-0, so corners needs at least four points, each scaled
        /// and then offset.
        /// </summary>
        private void DrawBox(NGraphics.ICanvas canvas, CVPoint[] corners, NGraphics.Color color, double width)
        {
            canvas.DrawLine(
                scale * corners[0].x + transposeX, scale * corners[0].y + transposeY,
                scale * corners[1].x + transposeX, scale * corners[1].y + transposeY,
                color,
                width);

            canvas.DrawLine(
                scale * corners[1].x + transposeX, scale * corners[1].y + transposeY,
                scale * corners[2].x + transposeX, scale * corners[2].y + transposeY,
                color,
                width);

            canvas.DrawLine(
                scale * corners[2].x + transposeX, scale * corners[2].y + transposeY,
                scale * corners[3].x + transposeX, scale * corners[3].y + transposeY,
                color,
                width);

            canvas.DrawLine(
                scale * corners[3].x + transposeX, scale * corners[3].y + transposeY,
                scale * corners[0].x + transposeX, scale * corners[0].y + transposeY,
                color,
                width);
        }

        private void DrawPauseOverlay(NGraphics.ICanvas canvas, CGRect rect)
        {
            NGraphics.Brush fillBrush = new SolidBrush(CColor.FromRGB(0, 0, 0, 0.75));
            canvas.FillRectangle(rect, fillBrush);
        }

        private void DrawCardReticle(NGraphics.ICanvas canvas, CGRect rect)
        {
            // In fill mode a 400-wide view gives a factor of 4, so the trapezoid is 172 tall, 152
            // wide at the top and 192 wide at the bottom, centered in the view.
            double heightFactor = this.CameraAspect == CameraAspect.ResizeToFit ? rect.Height * 0.00558 : rect.Width * 0.01;

            double x = rect.Width * 0.5;
            double y = rect.Height * 0.5;
            double height = 43 * heightFactor;
            double topWidth = 38 * heightFactor;
            double bottomWidth = 48 * heightFactor;

            double yTop = y - height * 0.5;
            double yBottom = y + height * 0.5;
            double xLeftTop = x - topWidth * 0.5;
            double xRightTop = x + topWidth * 0.5;
            double xLeftBottom = x - bottomWidth * 0.5;
            double xRightBottom = x + bottomWidth * 0.5;

            // Draws eight corner strokes: horizontal stubs reaching 20% of each edge inward from
            // the corners, and stubs along each side reaching 17.3% of the way down from the top
            // corners and 22.3% of the way up from the bottom ones; shadowOffset shifts each
            // stroke toward the inside.
            Action<double, CColor> DrawWithShadowAndColor = (shadowOffset, color) =>
            {
                canvas.DrawLine(xLeftTop, yTop + shadowOffset, xLeftTop + topWidth * 0.2, yTop + shadowOffset, color, RectangleOverlay.lineWidth);
                canvas.DrawLine(xRightTop, yTop + shadowOffset, xRightTop - topWidth * 0.2, yTop + shadowOffset, color, RectangleOverlay.lineWidth);
                canvas.DrawLine(xLeftBottom, yBottom - shadowOffset, xLeftBottom + bottomWidth * 0.2, yBottom - shadowOffset, color, RectangleOverlay.lineWidth);
                canvas.DrawLine(xRightBottom, yBottom - shadowOffset, xRightBottom - bottomWidth * 0.2, yBottom - shadowOffset, color, RectangleOverlay.lineWidth);
                canvas.DrawLine(xLeftTop + shadowOffset, yTop, xLeftTop * 0.827 + xLeftBottom * 0.173 + shadowOffset, yTop * 0.827 + yBottom * 0.173, color, RectangleOverlay.lineWidth);
                canvas.DrawLine(xRightTop - shadowOffset, yTop, xRightTop * 0.827 + xRightBottom * 0.173 - shadowOffset, yTop * 0.827 + yBottom * 0.173, color, RectangleOverlay.lineWidth);
                canvas.DrawLine(xLeftBottom + shadowOffset, yBottom, xLeftTop * 0.223 + xLeftBottom * 0.777 + shadowOffset, yTop * 0.223 + yBottom * 0.777, color, RectangleOverlay.lineWidth);
                canvas.DrawLine(xRightBottom - shadowOffset, yBottom, xRightTop * 0.223 + xRightBottom * 0.777 - shadowOffset, yTop * 0.223 + yBottom * 0.777, color, RectangleOverlay.lineWidth);
            };

            // The offset dark gray pass goes first so the white pass lands on top of it as a
            // shadow.
            DrawWithShadowAndColor(RectangleOverlay.lineWidth, Colors.DarkGray);
            DrawWithShadowAndColor(0, Colors.White);
        }
    }
}
