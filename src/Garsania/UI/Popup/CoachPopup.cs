/*
 * Draws a coach-mark callout: a white box with an outline and a small arrow on one side, holding
 * caller-supplied content and a close glyph. The drawing function builds the box outline as a
 * closed path and splices three arrow points into it. ArrowDirection and ArrowPlacement pick the
 * side and position of the arrow. The ArrowDirection setter also shifts the margins of the content
 * and close label so they stay clear of the arrow strip, and both setters invalidate the drawing
 * view so it repaints. A tap anywhere on the container closes the popup while TapInsideToClose is
 * true.
 */
using System;
using System.Collections.Generic;
using Garsania.UI.Controls;
using Xamarin.Forms;
using NGraphics;
using NControl.Abstractions;
using Garsania.UI;
using Rect = NGraphics.Rect;

namespace Garsania.UI.Popup
{
    public class CoachPopup : CloseablePopup
    {
        #region Fields

        /// <summary>
        /// Read once from the Android application context when the type is first used; every
        /// drawing length below is multiplied by it, so the arrow and outline scale with screen
        /// density.
        /// </summary>
        private static double density = global::Android.App.Application.Context.Resources.DisplayMetrics.Density;

        /// <summary>
        /// Canvas view spanning both grid rows behind the content; its DrawingFunction paints the
        /// callout shape.
        /// </summary>
        private NControlView background;
        /// <summary>
        /// Wrapper that holds CoachContent; its margin is adjusted per arrow direction.
        /// </summary>
        private ContentView coachContent;
        private FontAwesomeLabel labelClose;
        /// <summary>
        /// Height of the close row grows from 30 to 40 for an Up arrow, so the close glyph sits
        /// below the arrow strip at the top.
        /// </summary>
        private RowDefinition rowClose;
        private Direction arrowDirection;
        private Placement arrowPlacement;

        static Pen INVISIBLE_PEN = new Pen(NGraphics.Colors.Black.WithAlpha(0), 0);
        /// <summary>
        /// Translucent dark tint for the area around the callout.
        /// </summary>
        static Xamarin.Forms.Color BACKGROUND_SHADOW_BEHIND_POPUP = Xamarin.Forms.Color.FromRgba(0, 0, 0, 20);
        static NGraphics.Color BACKGROUND_POPUP_WHITE = NGraphics.Colors.White;
        /// <summary>
        /// Outline colour at 25% opacity, stroked at 4 × density wide around the whole shape, arrow
        /// included.
        /// </summary>
        static NGraphics.Color BACKGROUND_POPUP_DROP_SHADOW = NGraphics.Color.FromRGB(0.0, 0.0, 0.0, 0.25);

        #endregion

        #region Properties

        public enum Direction
        {
            Up,
            Down,
            Left,
            Right
        }

        public enum Placement
        {
            Start,
            Center,
            End
        }

        public View CoachContent
        {
            get { return coachContent.Content; }
            set { coachContent.Content = value; }
        }

        /// <summary>
        /// Root grid with row 0 for the close label and row 1 for the content; the background spans
        /// both.
        /// </summary>
        public Grid CoachContainer { get; private set; }

        /// <summary>
        /// The enum default is Up, which matches the margins and row height the constructor starts
        /// with, so the setter only needs to run for other directions.
        /// </summary>
        public Direction ArrowDirection
        {
            get { return arrowDirection; }
            set
            {
                arrowDirection = value;

                switch (arrowDirection)
                {
                    case Direction.Up:
                        coachContent.Margin = new Thickness(10, 0, 10, 10);
                        rowClose.Height = new GridLength(40);
                        labelClose.Margin = new Thickness(0,0,10,0);
                        break;

                    case Direction.Down:
                        coachContent.Margin = new Thickness(10, 0, 10, 20);
                        rowClose.Height = new GridLength(30);
                        labelClose.Margin = new Thickness(0,0,10,0);
                        break;

                    case Direction.Left:
                        coachContent.Margin = new Thickness(20, 0, 10, 10);
                        rowClose.Height = new GridLength(30);
                        labelClose.Margin = new Thickness(0,0,10,0);
                        break;

                    case Direction.Right:
                        coachContent.Margin = new Thickness(10, 0, 20, 10);
                        rowClose.Height = new GridLength(30);
                        labelClose.Margin = new Thickness(0,0,20,0);
                        break;
                }

                // Repaint so the arrow moves to the new side.
                background.Invalidate();
            }
        }

        public Placement ArrowPlacement
        {
            get { return arrowPlacement; }
            set
            {
                arrowPlacement = value;
                background.Invalidate();
            }
        }

        /// <summary>
        /// When false, taps on the callout are ignored by TapToClose.
        /// </summary>
        public bool TapInsideToClose { get; set; }

        #endregion

        #region Constructors

        public CoachPopup()
        {
            HasSystemPadding = true;
            BackgroundColor = BACKGROUND_SHADOW_BEHIND_POPUP;
            CloseWhenBackgroundIsClicked = true;
            // Set together with CloseWhenBackgroundIsClicked on this popup, as the base class
            // properties take them.
            BackgroundInputTransparent = true;
            TapInsideToClose = true;

            background = new NControlView
            {
                DrawingFunction = BackgroundDrawingFunction
            };

            coachContent = new ContentView
            {
                Margin = new Thickness(10, 0, 10, 10),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true)
            };

            labelClose = new FontAwesomeLabel
            {
                AutomationId = "coachButtonClose",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.End, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.End, false),
                Margin = new Thickness(0, 0, 10, 0),
                TextColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["TCGmediumLightGrey"],
                UseSolidFont = false,
                Text = FontAwesomeLabel.FATimes
            };

            CoachContainer = new Grid
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            rowClose = new RowDefinition() { Height = new GridLength(40) };
            CoachContainer.RowDefinitions.Add(rowClose);
            CoachContainer.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // The background is added first so it is drawn beneath the close label and content.
            CoachContainer.Children.Add(background, 0, 0);
            Grid.SetRowSpan(background, 2);
            CoachContainer.Children.Add(labelClose, 0, 0);
            CoachContainer.Children.Add(coachContent, 0, 1);

            // The tap is attached to the whole container, so a tap on the content also closes when
            // TapInsideToClose is set.
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += TapToClose;
            CoachContainer.GestureRecognizers.Add(tapGesture);

            Content = CoachContainer;
        }

        #endregion

        /// <summary>
        /// Async void because it is an event handler; Close comes from the base class.
        /// </summary>
        async void TapToClose(object sender, EventArgs e)
        {
            if (TapInsideToClose)
            {
                await Close(true);
            }
        }

        #region Drawing

        void BackgroundDrawingFunction(ICanvas canvas, Rect rect)
        {
            var white = new SolidBrush(BACKGROUND_POPUP_WHITE);
            var pen = new Pen(BACKGROUND_POPUP_DROP_SHADOW, density * 4);

            double x = 0;
            double xMax = 0;
            double yMin = 0;
            double yMax = 0;
            double arrowEdge = 0;
            double arrowOffset = 0;

            // The shape is inset by 10 × density on the arrow side, leaving room for the arrow tip
            // inside rect; arrowOffset points outward, negative for Up and Left. Example with
            // density 2 and Up: yMin = 20, arrowEdge = 20, arrowOffset = -20, so the tip reaches y
            // = 0.
            switch (ArrowDirection)
            {
                case Direction.Up:
                case Direction.Down:
                    {
                        x = 0;
                        xMax = rect.Width;
                        yMin = ArrowDirection == Direction.Up ? density * 10 : 0;
                        yMax = rect.Height - (ArrowDirection == Direction.Down ? density * 10 : 0);
                        arrowEdge = ArrowDirection == Direction.Down ? yMax : yMin;
                        arrowOffset = ArrowDirection == Direction.Up ? density * -10 : density * 10;
                    }
                    break;

                case Direction.Left:
                case Direction.Right:
                    {
                        x = ArrowDirection == Direction.Left ? density * 10 : 0;
                        xMax = rect.Width - (ArrowDirection == Direction.Right ? density * 10 : 0);
                        yMin = 0;
                        yMax = rect.Height;
                        // For the side arrows, arrowEdge holds the x coordinate of the arrowed edge.
                        arrowEdge = ArrowDirection == Direction.Right ? xMax : x;
                        arrowOffset = ArrowDirection == Direction.Left ? density * -10 : density * 10;
                    }
                    break;
            }

            var points = new List<PathOp>();

            // Background
            points.Add(new MoveTo(x, yMin));
            points.Add(new LineTo(xMax, yMin));
            points.Add(new LineTo(xMax, yMax));
            points.Add(new LineTo(x, yMax));
            points.Add(new ClosePath());

            double arrowStart = 0;
            int arrowInsert = 0;
            double arrowAdjustment = 0;

            switch (ArrowDirection)
            {
                case Direction.Up:
                case Direction.Down:
                    {
                        arrowInsert = ArrowDirection == Direction.Up ? 1 : 3;
                        arrowAdjustment = density * (ArrowDirection == Direction.Up ? 10 : -10);

                        switch (ArrowPlacement)
                        {
                            case Placement.Start:
                                // Up starts at 20 and runs forward, Down starts at 40 and runs
                                // backward, so both tips land 30 × density from the left edge.
                                arrowStart = density * (ArrowDirection == Direction.Up ? 20 : 40);
                                break;

                            // Subtracting arrowAdjustment puts the tip at the midpoint. Example,
                            // density 2, width 300, Up: arrowAdjustment = 20, arrowStart = 130,
                            // points (130,20), (150,0), (170,20). For Down, arrowAdjustment = -20,
                            // arrowStart = 170 and the tip is again at 150.
                            case Placement.Center:
                                arrowStart = xMax / 2 - arrowAdjustment;
                                break;

                            case Placement.End:
                                // Mirrors Start so the tip lands 30 × density from the right end.
                                arrowStart = xMax - density * (ArrowDirection == Direction.Up ? 40 : 20);
                                break;
                        }

                        points.InsertRange(arrowInsert, new PathOp[]
                        {
                            new LineTo(arrowStart, arrowEdge),
                            new LineTo(arrowStart + arrowAdjustment, arrowEdge + arrowOffset),
                            new LineTo(arrowStart + arrowAdjustment * 2, arrowEdge)
                        });
                    }
                    break;

                case Direction.Left:
                case Direction.Right:
                    {
                        arrowInsert = ArrowDirection == Direction.Right ? 2 : 4;
                        arrowAdjustment = density * (ArrowDirection == Direction.Right ? 10 : -10);

                        switch (ArrowPlacement)
                        {
                            case Placement.Start:
                                arrowStart = density * (ArrowDirection == Direction.Right ? 20 : 40);
                                break;

                            case Placement.Center:
                                arrowStart = yMax / 2 - arrowAdjustment;
                                break;

                            case Placement.End:
                                arrowStart = yMax - density * (ArrowDirection == Direction.Right ? 40 : 20);
                                break;
                        }

                        points.InsertRange(arrowInsert, new PathOp[]
                        {
                            new LineTo(arrowEdge, arrowStart),
                            new LineTo(arrowEdge + arrowOffset, arrowStart + arrowAdjustment),
                            new LineTo(arrowEdge, arrowStart + arrowAdjustment * 2),
                        });
                    }
                    break;
            }

            // The list is drawn as one path, so the arrow is filled and outlined together with the
            // box.
            canvas.DrawPath(points, pen, white);
        }

        #endregion
    }
}
