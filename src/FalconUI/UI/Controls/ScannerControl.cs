using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Garsania.Utils;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using FalconUI.Camera;
using Garsania.UI.Controls;
using FalconUI.Utils;

namespace FalconUI.UI.Controls
{
	public class ScannerControl : ContentView
	{
		// ---------- Private Data ---------- //

		private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

		// ---------- FPS Tracking ---------- //

		private static int FPS_FRAMES = 5; // Tune here how smoothly we see the FPS result change.

		/// <summary>
		/// Internally keeps track of an array of the most recent frame times.
		/// </summary>
		private long[] fpsFrameMs = new long[FPS_FRAMES];

		/// <summary>
		/// The clock used to calculate how long a given frame took to process.
		/// </summary>
		private Stopwatch fpsClock;

		/// <summary>
		/// ElapsedMilliseconds value that we saw last time we received a frame, and hence can calculate the FPS for.
		/// </summary>
		private long fpsLastElapsed;

		/// <summary>
		/// Our internal fps label, this is drawn over the top of the camera view.
		/// </summary>
		private Label labelFPS;

		/// <summary>
		/// The last index within the fps results where we wrote a value to.
		/// </summary>
		private int fpsLastIndex;

		/// <summary>
		/// Records the pause/resume time from the last time it was pressed.
		/// </summary>
		private DateTime pauseResumeTime;

		/// <summary>
		/// Keeps track of the state of the camera preview before it was turned off because
		/// input parameters required a suspension of the current capture state.
		/// </summary>
		private bool? suspendedCaptureActiveValue;

		// ---------- Controls ---------- //

		protected Grid grid;
		RowDefinition buttonSpacerRow;
		CameraPreview cameraPreview;
		RectangleOverlay rectOverlay;
		CircularButtonControl buttonBacklight;
		CircularButtonControl buttonPauseResume;
		Label labelPaused;

		/// <summary>
		/// N.B. The camera preview, the overlay and the paused label span the whole grid, the
		/// buttons and the fps label sit in the right hand column.
		/// </summary>
		public ScannerControl()
		{
			grid = new Grid()
			{
				RowSpacing = 0.0,
				ColumnSpacing = 0.0
			};

			buttonSpacerRow = new RowDefinition();
			// The spacer row must have its height before it is added, so ShowButtonSpacerRow and
			// ButtonSpacerRowHeight read a real value.
			SetButtonSpacerRowWithSpace();

			grid.RowDefinitions.Add(buttonSpacerRow);
			grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(44) });
			grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(44) });
			grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50) });

			cameraPreview = new CameraPreview();
			cameraPreview.AutomationId = "scannerCameraPreview";
			cameraPreview.Camera = CameraOptions.Rear;
			cameraPreview.Aspect = CameraAspect.ResizeToFill;
			cameraPreview.NewFrameResult += OnNewFrameResult;

			rectOverlay = new RectangleOverlay();
			rectOverlay.CameraAspect = CameraAspect.ResizeToFill;


			buttonBacklight = new CircularButtonControl();
			buttonBacklight.AutomationId = "scannerButtonBacklight";
			buttonBacklight.HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false);
			buttonBacklight.FillColor = Color.Transparent;
			buttonBacklight.BorderColor = Color.Transparent;
			buttonBacklight.FontSize = 26.0;
			buttonBacklight.FAIcon = FontAwesomeLabel.FABolt;
			buttonBacklight.UseSolidFont = false;
			buttonBacklight.Command = new Command(OnButtonBacklightClick);

			buttonPauseResume = new CircularButtonControl();
			buttonPauseResume.AutomationId = "scannerButtonPauseResume";
			buttonPauseResume.HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false);
			buttonPauseResume.FillColor = Color.Transparent;
			buttonPauseResume.BorderColor = Color.Transparent;
			buttonPauseResume.FontSize = 28.0;
			buttonPauseResume.FAIcon = FontAwesomeLabel.FAPauseCircle;
			buttonPauseResume.UseSolidFont = false;
			buttonPauseResume.Command = new Command(() => OnButtonPauseResumeClick());

			labelFPS = new Label();
			labelFPS.AutomationId = "scannerLabelFPS";
			labelFPS.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			labelFPS.Margin = new Thickness(0.0, 0.0, 5.0, 0.0);
			labelFPS.TextColor = Color.White;
			labelFPS.Text = "";
			labelFPS.HorizontalOptions = new LayoutOptions(LayoutAlignment.End, false);
			labelFPS.VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false);

			labelPaused = new Label();
			labelPaused.AutomationId = "scannerLabelPaused";
			labelPaused.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
			labelPaused.TextColor = Color.White;
			labelPaused.Text = "";
			labelPaused.HorizontalTextAlignment = TextAlignment.Center;
			labelPaused.VerticalTextAlignment = TextAlignment.Center;
			labelPaused.HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, expands: true);
			labelPaused.VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, expands: true);

			TapGestureRecognizer pausedTap = new TapGestureRecognizer();
			pausedTap.Tapped += (s, e) => 
			{
				// N.B. It is important to raise the event first, as otherwise the parent
				// View browsing for the dashboard will not have been updated to state of error
				// display / presentation.
				CameraTapped?.Invoke(this, new System.EventArgs());

				// Resumes after the event is raised, so handlers run while capture is still
				// paused.
				OnButtonPauseResumeClick(true);
			};
			labelPaused.GestureRecognizers.Add(pausedTap);

			// -------------------------------------------------- //

			grid.Children.Add(cameraPreview, 0, 0);
			Grid.SetRowSpan(cameraPreview, 4);
			Grid.SetColumnSpan(cameraPreview, 3);

			grid.Children.Add(rectOverlay, 0, 0);
			Grid.SetRowSpan(rectOverlay, 4);
			Grid.SetColumnSpan(rectOverlay, 3);

			grid.Children.Add(labelPaused, 0, 0);
			Grid.SetRowSpan(labelPaused, 4);
			Grid.SetColumnSpan(labelPaused, 3);

			grid.Children.Add(buttonBacklight, 2, 1);
			grid.Children.Add(buttonPauseResume, 2, 2);
			grid.Children.Add(labelFPS, 2, 3);

			Content = grid;

			// -------------------------------------------------- //

			fpsClock = new Stopwatch();
			fpsClock.Start();

			pauseResumeTime = DateTime.Now;
		}

		/// <summary>
		/// Its useful to control when to show the button spacer row.  When its not shown we can
		/// use the padding for the modal view to override the positioning of the camera so it is not
		/// as close to the middle of the screen.
		/// </summary>
		public bool ShowButtonSpacerRow
		{
			// This assumes the shown height is always above zero, which holds for the 14 set by
			// SetButtonSpacerRowWithSpace.
			get => buttonSpacerRow.Height.Value > 0;
			set
			{
				if (value)
				{
					SetButtonSpacerRowWithSpace();
				}
				else
				{
					buttonSpacerRow.Height = new GridLength(0);
				}
			}
		}

		/// <summary>
		/// Called to determine the height of the button spacer row.  This is useful if
		/// you ever need to lay out elements within the view.
		/// </summary>
		public double ButtonSpacerRowHeight
		{
			get => buttonSpacerRow.Height.Value;
		}

		/// <summary>
		/// Gives the button spacer row its default spacing.
		/// </summary>
		private void SetButtonSpacerRowWithSpace()
		{
			buttonSpacerRow.Height = new GridLength(14);
		}

		/// <summary>
		/// Main camera preview uses either full or square camera format.
		/// </summary>
		public CameraAspect Aspect
		{
			get => cameraPreview.Aspect;
			set
			{
				cameraPreview.Aspect = value;
				// The overlay must use the same aspect as the preview, so its rectangles line up
				// with the picture.
				rectOverlay.CameraAspect = value;
			}
		}

		/// <summary>
		/// N.B. We need to overload this to turn on / off the camera.
		/// </summary>
		public new bool IsVisible
		{
			get => base.IsVisible;
			set
			{
				base.IsVisible = value;
				// Hiding saves and stops capture, and showing restores it. Hiding twice in a row
				// reports an error.
				if (!value)
				{
					SuspendCaptureStatus();
				}
				else
				{
					ResumeCaptureStatus();
				}
			}
		}

		/// <summary>
		/// Called to suspend the state of the capture, we can later use 'ResumeCaptureStatus' to
		/// restore to the value before it was suspended.
		///
		/// Calling this multiple times without calling 'ResumeCaptureStatus' in between will report
		/// an error, since we are tracking the state to avoid the bug(s) in how iOS stops the
		///  capturing of camera video from the camera.
		///
		/// Revisit the Xamarin.Forms team following this: https://bugzilla.xamarin.com/show_bug.cgi?id=29457
		/// </summary>
		public void SuspendCaptureStatus()
		{
			// A second suspend without a resume keeps the first saved state and only reports it,
			// so the later resume still restores the original value.
			if (suspendedCaptureActiveValue != null)
			{
				Logging.ReportError(Log, $"Attempting to suspend the current CaptureActive state when state value of '{suspendedCaptureActiveValue}' is already suspended!");
			}
			else
			{
				suspendedCaptureActiveValue = cameraPreview.CaptureActive;
			}

			// Capture is turned off even when the suspend was a repeat.
			cameraPreview.CaptureActive = false;
		}

		/// <summary>
		/// N.B. See 'SuspendCaptureStatus' for more details / how this should be used.
		///
		/// Restores the state that was set before it was suspended.
		/// </summary>
		public void ResumeCaptureStatus()
		{
			// Resume with nothing suspended does nothing, so showing an unsuspended control leaves
			// capture as it is.
			if (suspendedCaptureActiveValue != null)
			{
				cameraPreview.CaptureActive = (bool)suspendedCaptureActiveValue;
				suspendedCaptureActiveValue = null;
			}
		}

		// ---------- Events ---------- //

		/// <summary>
		/// Raised when new cards are detected from the camera, with the ids of the
		/// cards that were found.
		/// </summary>
		public event EventHandler<ScanEventArgs> ProductScanned;

		/// <summary>
		/// When the user taps the camera, we want the dashboard to refresh to no alert.
		/// </summary>
		public event EventHandler<EventArgs> CameraTapped;

		// ---------- Event Handlers ---------- //

		private void OnNewFrameResult(object sender, NewFrameResultEventArgs args)
		{
			if (args != null) // Plugin bug?
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// Both reads happen on the main thread, so the interval covers the time
					// between posted callbacks, not between camera callbacks. The first frame
					// measures from when the control was built.
					var currentFrameMs = fpsClock.ElapsedMilliseconds - fpsLastElapsed;
					fpsLastElapsed = fpsClock.ElapsedMilliseconds;
					
					ProcessFrameFPS(currentFrameMs);

					rectOverlay.NewFrameResult(args);

					if (ProductScanned != null)
					{
						// Frames with no new cards raise no event, so ProductScanned only sees
						// non-empty id lists.
						if (args.NewCardsFound != null && args.NewCardsFound.Count > 0)
						{
							var cardIds = new List<int>();
							foreach (var scan in args.NewCardsFound)
							{
								// Only the best guess per scan is kept, so the ids keep the order
								// of NewCardsFound and may repeat.
								cardIds.Add(scan.getBestGuess().ClosestCardId);
							}
							var scanEventArgs = new ScanEventArgs(cardIds, currentFrameMs);
							ProductScanned?.Invoke(this, scanEventArgs);
						}
					}
				});
			}
		}

		private void OnButtonBacklightClick()
		{
			if (cameraPreview.Flashlight == FlashlightOptions.LightOn)
			{
				cameraPreview.Flashlight = FlashlightOptions.LightOff;
				buttonBacklight.UseSolidFont = false;
			}
			else
			{
				cameraPreview.Flashlight = FlashlightOptions.LightOn;
				buttonBacklight.UseSolidFont = true;
			}
		}

		/// <summary>
		/// N.B. When initialized from a tap gesture, not a button click, only unpauses.
		/// </summary>
		private void OnButtonPauseResumeClick(bool unpauseOnly = false)
		{
			// A tap on the paused label always resumes, even when capture is already running.
			if (cameraPreview.CaptureActive && !unpauseOnly)
			{
				DateTime now = DateTime.Now;
				// Times the gap since the last pause or resume, counted from construction for the
				// first press.
				Analytics.LogEventWithTiming(Analytics.Event.ScanPauseWithTimeBetweenLastAction, (int)(now - pauseResumeTime).TotalMilliseconds);
				Analytics.LogIfRecentConjoinedEvent(Analytics.Event.CameraActivePausedListExpanded, Analytics.Event.ScanViewListExpanded, 2000);
				pauseResumeTime = now;

				cameraPreview.CaptureActive = false;
				rectOverlay.CameraPaused = true;
				labelPaused.Text = $"Scanning Paused\nTap to Resume";
				buttonPauseResume.FAIcon = FontAwesomeLabel.FAPlayCircle;
			}
			else
			{
				DateTime now = DateTime.Now;
				Analytics.LogEventWithTiming(Analytics.Event.ScanUnpauseWithTimeBetweenLastAction, (int)(now - pauseResumeTime).TotalMilliseconds);
				Analytics.LogIfRecentConjoinedEvent(Analytics.Event.CameraActiveResumedListContracted, Analytics.Event.ScanViewListContracted, 2000);
				pauseResumeTime = now;

				cameraPreview.CaptureActive = true;
				rectOverlay.CameraPaused = false;
				labelPaused.Text = "";
				buttonPauseResume.FAIcon = FontAwesomeLabel.FAPauseCircle;
			}
		}

		/// <summary>
		/// Called once for every frame result to track the current FPS of the system.  This will
		/// track the passed in 'currentFrameMs' into our fps averaging.
		/// </summary>
		private void ProcessFrameFPS(long currentFrameMs)
		{
			if (Settings.ShowFPS)
			{
				// The array is a ring of the last FPS_FRAMES intervals. Until it first fills, the
				// empty slots count as zero and make the average too low.
				fpsFrameMs[fpsLastIndex] = currentFrameMs;
				fpsLastIndex = (fpsLastIndex + 1) % FPS_FRAMES;

				double totalMs = 0.0;
				for (int i = 0; i < FPS_FRAMES; i++)
				{
					totalMs += fpsFrameMs[i];
				}
				double avgMs = totalMs / FPS_FRAMES;
				// For example, intervals of 40, 40, 50, 30 and 40 ms give a 40 ms average, which
				// is 25.0 fps. An all-zero window gives infinity.
				double fps = 1.0 / avgMs * 1000.0;

				// The label only updates once per full turn of the ring, every fifth frame, to
				// keep the text steady.
				if (fpsLastIndex == 0)
				{
					labelFPS.Text = $"{fps.ToString("n1")}fps";
				}
			}
		}
	}

	/// <summary>
	/// An extended EventArgs to be able to send back the results of what was just
	/// scanned in.
	/// </summary>
	public class ScanEventArgs : EventArgs
	{
		// ---------- POD Data ---------- //

		/// <summary>
		/// The card product ids that were found, taken from the result of NewFrameResult (NewCardsFound).
		/// </summary>
		public List<int> ProductsFound { get; private set; }

		/// <summary>
		/// The time that the frame took to calculate.
		/// </summary>
		public long CurrentFrameMs { get; private set; }

		public ScanEventArgs(List<int> products, long currentFrameMs)
		{
			ProductsFound = products;
			CurrentFrameMs = currentFrameMs;
		}
	}
}
