using Garsania.Utils;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Garsania.UI.Controls
{
	/// <summary>
	/// Rounded fill button uses this class with its embedded picker control.
	/// The user is able to tap the rounded fill button which opens the picker.
	/// Afterwards, the picker items are used by this class.
	/// </summary>
	public class RoundedFillButtonPicker : RoundedFillButton
	{
		/// <summary>
		/// Fill button that opens an invisible Picker placed in its grid when tapped. Items and
		/// selection are mirrored into fields so they survive a rebuild of the picker.
		/// </summary>
		static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

		Picker picker;
		IList savedPickerItems;
		Object savedPickerSelection;

		/// <summary>
		/// Occurs when an item is selected in the underlying picker.
		/// </summary>
		public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

		public RoundedFillButtonPicker()
		{
			RebuildPickerControl();

			this.Command = new Command(() =>
			{
				// Open the picker when the rounded fill button is pressed.
				// BeginInvokeOnMainThread is used in case opening the Picker fails so we can recover.

				Device.BeginInvokeOnMainThread(async () =>
				{
					int pickerCreationAttempts = 3;
					bool success = false;

					// Up to three attempts. After each failure it waits 100 ms and rebuilds the
					// picker. Failures are logged with the remaining count, and the last failure
					// is only logged, not rethrown.
					while (pickerCreationAttempts > 0 && !success)
					{
						try
						{
							this.picker.Focus();
							success = true;
						}
						catch (Exception e)
						{
							Utils.Logging.ReportError(Log, e, "Unable to open picker from RoundedFillButtonPicker", new Dictionary<string, string>() { { "attemptsRemain", pickerCreationAttempts.ToString() } });

							// There was a reported crash at GooglePlay which was found to be a failure to create a picker.
							// So the we add a small delay, rebuild the picker control, and try again up to three times

							await Task.Delay(100);
							pickerCreationAttempts--;
							RebuildPickerControl();
						}
					}
				});
			});
		}

		private void RebuildPickerControl()
		{
			// The old picker is removed from the grid before the new one is added, so at most one
			// picker stays in the container.
			if (this.picker != null)
			{
				this.gridContainer.Children.Remove(this.picker);
			}
			this.picker = new Picker();

			// The Picker is made visible but tiny and transparent.
			this.picker.IsVisible = true;
			// 1×1 at zero opacity but still visible, so Focus can open it without it showing on
			// the screen.
			this.picker.WidthRequest = 1;
			this.picker.HeightRequest = 1;
			this.picker.Opacity = 0;
			this.gridContainer.Children.Add(this.picker);

			if (this.savedPickerItems != null)
			{
				this.picker.ItemsSource = this.savedPickerItems;
			}
			// Restores the items before the selection, since the selected item has to be in the
			// restored list.
			if (this.savedPickerSelection != null)
			{
				this.picker.SelectedItem = this.savedPickerSelection;
			}

			// Capture changes to the underlying Picker, and propagate them to the RoundedFillButtonPicker.
			this.picker.SelectedIndexChanged += Picker_SelectedIndexChanged;
		}

		private void Picker_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A negative index means nothing is selected, so the text stays as it is and no event
			// is raised.
			if (this.picker.SelectedIndex >= 0)
			{
				// Saved so that a rebuilt picker keeps the user's choice.
				this.savedPickerSelection = this.picker.SelectedItem;
				this.Text = this.picker.SelectedItem.ToString();

				var selectedItemChangedEventArgs = new SelectedItemChangedEventArgs(this.picker.SelectedItem, this.picker.SelectedIndex);
				ItemSelected?.Invoke(this, selectedItemChangedEventArgs);
			}
		}

		/// <summary>
		/// Gets the underlying Picker control's ItemsSource property.
		/// </summary>
		/// <value>The items.</value>
		public IList PickerItems
		{
			get
			{
				return this.picker.ItemsSource;
			}
			set
			{
				// Saved so that a rebuilt picker gets the same items.
				this.savedPickerItems = value;
				this.picker.ItemsSource = value;
			}
		}

		/// <summary>
		/// Gets the underlying Picker control's SelectedItem property.
		/// </summary>
		/// <value>The selected item.</value>
		public Object SelectedItem
		{
			get => this.picker.SelectedItem;
			set
			{
				this.savedPickerSelection = value;
				this.picker.SelectedItem = value;
				// A null selection clears the button text.
				this.Text = value != null ? value.ToString() : null;
			}
		}
    }
}
