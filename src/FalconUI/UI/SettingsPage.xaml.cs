/*
 * Loads the stored preferences into this settings screen's controls when it is built, then writes
 * each change straight back to the Settings store and reports it as an analytics user property.
 * Most pickers are filled with display strings and mapped back by string, so the display-string
 * helpers must turn a value into a string and back. While the page is visible it listens for flag
 * events to offer a restart when a database update is ready. A manual update check is guarded
 * against re-entry. A hidden testing section is unlocked by tapping the verification description,
 * and the unlock is persisted.
 */
using System;
using FalconDB;
using FalconDB.Market;
using FalconUI.Services;
using FalconUI.UI.Controls;
using FalconUI.Utils;
using Garsania.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FalconUI.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Counts taps on the verification description for this page instance only. It grows only
        /// while testing settings are hidden and the threshold is 5.
        /// </summary>
        private int descriptionTapsForTestingSettings;
        /// <summary>
        /// Parent page passed into the web view popups for the privacy policy and account deletion.
        /// </summary>
        private MainPage mainPage;
	    /// <summary>
	    /// True while a manual update check, including its dialogs, is still running, so further
	    /// taps on the cell are ignored until it ends.
	    /// </summary>
	    private bool checkingUpdates;

	    /// <summary>
	    /// Texts for the update-check cell; DB_UPDATE_CHECK is the idle text restored after every
	    /// outcome except a background download.
	    /// </summary>
	    private const string DB_UPDATE_CHECK = "Check for Database Update";
        private const string DB_UPDATE_DOWNLOADING = "Downloading...";
        private const string DB_UPDATE_CHECKING = "Checking...";

        public SettingsPage(MainPage parent)
        {
            mainPage = parent;
            // The named controls used below exist only after InitializeComponent, so the setup
            // must follow it.
            InitializeComponent();

            Analytics.ScreenChange(Analytics.Screen.Settings);
            AddTapGesture(verificationDesc, DescriptionTapped);
            AddTapGesture(cellPlainTextSettings, PlainTextSettingsClicked);
            AddTapGesture(cellCSVSettings, CSVSettingsClicked);
            AddTapGesture(cellCheckForUpdates, CheckForUpdatesClicked);
            AddTapGesture(cellViewPrivacyPolicy, OnViewPrivacyPolicy);
            AddTapGesture(cellDeleteAccount, OnDeleteAccount);
            
            // The slider's positions 1 to 4 stand for thresholds 1, 2, 3 and 5, so a stored 5 is
            // shown at position 4 and any other value is shown as is.
            verificationSlider.Value = Settings.BucketFillThreshold == 5 ? 4 : Settings.BucketFillThreshold;
            UpdateVerificationDesc();
            
            //Prices
            pickerPrices.Items.Add(PricingUtils.GetDisplayString(PricingProvider.ElreFenMid));
            pickerPrices.Items.Add(PricingUtils.GetDisplayString(PricingProvider.ElreFenLow));
            pickerPrices.Items.Add(PricingUtils.GetDisplayString(PricingProvider.ElreFenDirectLow));
            pickerPrices.Items.Add(PricingUtils.GetDisplayString(PricingProvider.ElreFenMarketSpecific));
            // The selection is found by matching the stored provider's display string; if it
            // matches none of the four items, IndexOf gives -1 and nothing is selected.
            pickerPrices.SelectedIndex = pickerPrices.Items.IndexOf(PricingUtils.GetDisplayString(Settings.PricingProvider));

	        //Scanning
            switchPlaySounds.On = Settings.PlaySounds;
            switchScanGuideline.On = Settings.ShowAimingReticle;

			//Exporting
			pickerClipboardOutput.Items.Add(SettingsUtils.GetOutputDisplayString(Settings.Output.PlainText));
            pickerClipboardOutput.Items.Add(SettingsUtils.GetOutputDisplayString(Settings.Output.CSV));
            // The four output pickers each get the same two items in the same order, and each
            // selects its own stored format by display string.
            pickerClipboardOutput.SelectedIndex = pickerClipboardOutput.Items.IndexOf(
                SettingsUtils.GetOutputDisplayString(Settings.ClipboardOutputFormat));

            pickerEmailOutput.Items.Add(SettingsUtils.GetOutputDisplayString(Settings.Output.PlainText));
            pickerEmailOutput.Items.Add(SettingsUtils.GetOutputDisplayString(Settings.Output.CSV));
            pickerEmailOutput.SelectedIndex = pickerEmailOutput.Items.IndexOf(
                SettingsUtils.GetOutputDisplayString(Settings.EmailOutputFormat));

            pickerFileOutput.Items.Add(SettingsUtils.GetOutputDisplayString(Settings.Output.PlainText));
            pickerFileOutput.Items.Add(SettingsUtils.GetOutputDisplayString(Settings.Output.CSV));
            pickerFileOutput.SelectedIndex = pickerFileOutput.Items.IndexOf(
                SettingsUtils.GetOutputDisplayString(Settings.FileOutputFormat));

            pickerAppOutput.Items.Add(SettingsUtils.GetOutputDisplayString(Settings.Output.PlainText));
            pickerAppOutput.Items.Add(SettingsUtils.GetOutputDisplayString(Settings.Output.CSV));
            pickerAppOutput.SelectedIndex = pickerAppOutput.Items.IndexOf(
                SettingsUtils.GetOutputDisplayString(Settings.AppOutputFormat));

            switchEmailAttachment.On = Settings.EmailAsAttachment;

	        //Updates
	        pickerAutoUpdatePreference.Items.Add(SettingsUtils.GetAutoUpdateDisplayString(Settings.AutoUpdatePreferenceOptions.WifiOnly));
	        pickerAutoUpdatePreference.Items.Add(SettingsUtils.GetAutoUpdateDisplayString(Settings.AutoUpdatePreferenceOptions.Always));
	        // The enum value is used directly as the index, so the items must be added in the
	        // enum's numeric order; AutoUpdatePreferenceSelectionChanged casts the index back the
	        // same way.
	        pickerAutoUpdatePreference.SelectedIndex = (int)Settings.AutoUpdatePreference;

			// The flag is persisted by DescriptionTapped, so once unlocked the section is added
			// every time the page is built.
			if (Settings.ShowTestingSettings)
            {
                AddTestingSettingsSection();
            }
        }

        protected override void OnAppearing()
        {
	        base.OnAppearing();
	        // Subscribing here and unsubscribing in OnDisappearing means update-ready prompts
	        // appear only while this page is shown, and a page that reappears does not gain a
	        // second handler.
	        MessageService.OnFlagRaised += FlagRaised;
        }

        protected override void OnDisappearing()
        {
	        base.OnDisappearing();
	        MessageService.OnFlagRaised -= FlagRaised;
        }

		/// <summary>
		/// Each call adds a new recognizer, so calling it twice for one view would run the handler
		/// twice per tap.
		/// </summary>
		private static void AddTapGesture(View element, EventHandler onTapped)
	    {
		    TapGestureRecognizer tapGesture = new TapGestureRecognizer();
		    tapGesture.Tapped += onTapped;
		    element.GestureRecognizers.Add(tapGesture);
	    }

        /// <summary>
        /// Builds a one-row table section whose row opens TestingSettingsPage, and appends it to
        /// the end of tableViewRoot. The constructor and DescriptionTapped both call it; the
        /// ShowTestingSettings check in DescriptionTapped keeps it from being added twice.
        /// </summary>
        private void AddTestingSettingsSection()
        {
            Label settingsLabel = new Label
            {
                AutomationId = "settingsLabelTestingSettings",
                Text = "Testing Settings",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false)
            };

            Label settingsGoIcon = new Label
            {
                Text = ">",
                TextColor = Color.Gray,
                Opacity = 0.5,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.End, false),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false)
            };

            StackLayout settingsCell = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 10, 15, 10)
            };
            settingsCell.Children.Add(settingsLabel);
            settingsCell.Children.Add(settingsGoIcon);

            TableSection settingsTableSection = new TableSection("Testing");
            settingsTableSection.Add(new ViewCell{View = settingsCell});
            // The tap is attached to the row's StackLayout, not to the ViewCell, so only taps on
            // that layout open the page.
            AddTapGesture(settingsCell, async (s, e) => 
            {
                // Show TestingSettingsPage
                await Navigation.PushAsync(new TestingSettingsPage());
            });

            tableViewRoot.Add(settingsTableSection);
        }

        private void DescriptionTapped(object sender, EventArgs e)
        {
            // Taps count only at the highest level (threshold 5, slider at position 4) while the
            // section is still hidden. The tenth such tap sets the persisted flag, which then
            // blocks this branch, so the section is added once.
            if (!Settings.ShowTestingSettings && Settings.BucketFillThreshold == 5)
            {
                descriptionTapsForTestingSettings++;
                if (descriptionTapsForTestingSettings >= 10)
                {
                    Settings.ShowTestingSettings = true;
                    AddTestingSettingsSection();
                    Sound.Play(Sound.Effect.PriceHigh);
                }
            }
        }

        public void VerificationSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The slider moves continuously, so its value is rounded and snapped back to a whole
            // position; for example, 2.6 becomes 3.
            var newValue = (int)Math.Round(e.NewValue);
            verificationSlider.Value = newValue;

            // Position 4 is stored as threshold 5, so 4 is never stored; for example, slider 4
            // gives 5 and slider 2 gives 2.
            Settings.BucketFillThreshold = newValue == 4 ? 5 : newValue;
            UpdateVerificationDesc();
            Analytics.SetUserProperty(Analytics.UserProperty.ScanVerificationLevel, Settings.BucketFillThreshold);
        }

        public void UpdateVerificationDesc()
        {
            // Only thresholds 1, 2, 3 and 5 have a text; any other value leaves the previous
            // description in place.
            switch (Settings.BucketFillThreshold)
            {
                case 1:
                    verificationDesc.Text = "The fastest scan setting - identifies cards in a single pass, but some results may be inaccurate";
                    break;
                case 2:
                    verificationDesc.Text = "Double-checks scanned cards for greater accuracy";
                    break;
                case 3:
                    verificationDesc.Text = "Triple-checks scanned cards for greater accuracy, even in varied lighting";
                    break;
                case 5:
                    verificationDesc.Text = "The slowest, most accurate scan setting - keep the blue rectangle focused on the cards for five consecutive frames";
                    break;
            }
        }

        #region Pricing

        public void PricingProviderSelectionChanged(object sender, EventArgs e)
        {
            // -1 means no item is selected, as when the stored provider matched no item, and then
            // nothing is written.
            if (pickerPrices.SelectedIndex != -1)
            {
                PricingProvider pricingProvider = PricingUtils.GetFromDisplayString(pickerPrices.Items[pickerPrices.SelectedIndex]);
                // The setting is written only when the provider changes, but the analytics
                // property is sent on every selection event with a selected item.
                if (Settings.PricingProvider != pricingProvider)
                {
                    Settings.PricingProvider = pricingProvider;
                }
                Analytics.SetUserProperty(Analytics.UserProperty.PricingProvider, PricingUtils.GetSettingsValue(Settings.PricingProvider));
            }
        }

        #endregion

		#region Exporting

		/// <summary>
		/// Each output handler maps the chosen display string back to a Settings.Output value
		/// through SettingsUtils, stores it for its own channel and records it as a user property.
		/// </summary>
		public void ClipboardOutputSelectionChanged(object sender, EventArgs e)
        {
            if (pickerClipboardOutput.SelectedIndex != -1)
            {
                Settings.ClipboardOutputFormat = SettingsUtils.GetOutputFromDisplayString(pickerClipboardOutput.Items[pickerClipboardOutput.SelectedIndex]);
                Analytics.SetUserProperty(Analytics.UserProperty.ClipboardOutputFormat, SettingsUtils.GetOutputSettingsValue(Settings.ClipboardOutputFormat));
            }
        }

        public void EmailOutputSelectionChanged(object sender, EventArgs e)
        {
            if (pickerEmailOutput.SelectedIndex != -1)
            {
                Settings.EmailOutputFormat = SettingsUtils.GetOutputFromDisplayString(pickerEmailOutput.Items[pickerEmailOutput.SelectedIndex]);
                Analytics.SetUserProperty(Analytics.UserProperty.EmailOutputFormat, SettingsUtils.GetOutputSettingsValue(Settings.EmailOutputFormat));
            }
        }

        public void FileOutputSelectionChanged(object sender, EventArgs e)
        {
            if (pickerFileOutput.SelectedIndex != -1)
            {
                Settings.FileOutputFormat = SettingsUtils.GetOutputFromDisplayString(pickerFileOutput.Items[pickerFileOutput.SelectedIndex]);
                Analytics.SetUserProperty(Analytics.UserProperty.FileOutputFormat, SettingsUtils.GetOutputSettingsValue(Settings.FileOutputFormat));
            }
        }

        public void AppOutputSelectionChanged(object sender, EventArgs e)
        {
            if (pickerAppOutput.SelectedIndex != -1)
            {
                Settings.AppOutputFormat = SettingsUtils.GetOutputFromDisplayString(pickerAppOutput.Items[pickerAppOutput.SelectedIndex]);
                Analytics.SetUserProperty(Analytics.UserProperty.AppOutputFormat, SettingsUtils.GetOutputSettingsValue(Settings.AppOutputFormat));
            }
        }

        public void EmailAttachmentToggled(object sender, ToggledEventArgs e)
        {
            Settings.EmailAsAttachment = e.Value;
            Analytics.SetUserProperty(Analytics.UserProperty.EmailAsAttachment, Settings.EmailAsAttachment);
        }

        // Show Settings plain text
        public async void PlainTextSettingsClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPlainTextPage());
        }

        // Show Settings CSV
        public async void CSVSettingsClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsCSVPage());
        }
        #endregion

		#region Scanning

		public void PlaySoundsToggled(object sender, ToggledEventArgs e)
		{
			Settings.PlaySounds = e.Value;
			Analytics.SetUserProperty(Analytics.UserProperty.SoundsOn, Settings.PlaySounds);
		}

        public void ScanningGuidelineToggled(object sender, ToggledEventArgs e)
        {
            Settings.ShowAimingReticle = e.Value;
			Analytics.SetUserProperty(Analytics.UserProperty.ShowAimingReticle, Settings.ShowAimingReticle);
        }

		#endregion

		#region Updates

		/// <summary>
		/// Handles only DatabaseUpdateReady; every other event type is ignored and left unhandled.
		/// </summary>
		private void FlagRaised(MessageService.Events eventType, MessageService.FlagRaisedEventArgs e)
		{
			switch (eventType)
			{
				case MessageService.Events.DatabaseUpdateReady:
                    // The dialog is posted to the main thread because the event may be raised
                    // elsewhere, and the UI can be touched only from there.
                    Device.BeginInvokeOnMainThread(async () =>
					{
						bool restartApp = await DisplayAlert(
							"Card Database", 
							"A card database update is ready! Restart app to apply it now?", 
							"Restart", 
							"Later");

						if (restartApp)
						{
							// The database is closed before the main page is replaced with
							// AppLoaderPage, which restarts loading inside the running app so the
							// update can be applied.
							DB.Close();
							Application.Current.MainPage = new AppLoaderPage();
						}
						else
						{
                            Analytics.LogEvent(Analytics.Event.DatabaseUpdateSkipped);
                            labelCheckForUpdates.Text = DB_UPDATE_CHECK;
						}
					});

					// Set right away, before the user answers, because the dialog runs later on
					// the main thread.
					e.Handled = true;
					break;
			}
		}

        public async void CheckForUpdatesClicked(object sender, EventArgs e)
        {
            // A second tap while a check or its dialog is still pending does nothing.
            if (!checkingUpdates)
            {
                checkingUpdates = true;
                
                Analytics.LogEvent(Analytics.Event.DatabaseManualUpdateCheck);
                labelCheckForUpdates.Text = DB_UPDATE_CHECKING;
                
                // Awaits one update check and picks a dialog and label text for each kind of
                // response.
                switch (await DBManagerService.DatabaseUpdateCheck())
                {
                    case DBManagerService.DatabaseUpdateResponse.UpToDate:
                        await DisplayAlert(
                            "Card Database", 
                            "The card database is up-to-date.", 
                            "OK");

                        labelCheckForUpdates.Text = DB_UPDATE_CHECK;
                        break;
                    
                    case DBManagerService.DatabaseUpdateResponse.WaitingToApply:
					{
						bool restartApp = await DisplayAlert(
							"Card Database", 
							"A card database update is ready! Restart app to apply it now?", 
							"Restart", 
							"Later");

						if (restartApp)
						{
							DB.Close();
							Application.Current.MainPage = new AppLoaderPage();
						}
						else
						{
							Analytics.LogEvent(Analytics.Event.DatabaseUpdateSkipped);
                            labelCheckForUpdates.Text = DB_UPDATE_CHECK;
						}
                        break;
					}
					case DBManagerService.DatabaseUpdateResponse.DatabaseUpdateRequired:
					case DBManagerService.DatabaseUpdateResponse.InProgress:
						// The returned task is not awaited, so the dialog shows at once while the
						// work goes on. The label then stays at the downloading text until a
						// DatabaseUpdateReady prompt is declined or the page is built again.
						DBManagerService.DatabaseUpdateCheck(false, true);
						await DisplayAlert(
							"Card Database", 
							"A database update is available and downloading in the background now...", 
							"OK");
						labelCheckForUpdates.Text = DB_UPDATE_DOWNLOADING;
						break;
                    
                    case DBManagerService.DatabaseUpdateResponse.RequiresUserPermission:
                    {
						bool ok = await DisplayAlert(
							"Card Database", 
							"A card database update is available! Download it in the background now?  If not, then it will be downloaded later when you're connected to Wi-Fi.", 
							"Download", 
							"Later");

                        if (ok)
                        {
                            // Same call as above but with true as the first argument, made only
                            // after the user agrees to download now.
                            DBManagerService.DatabaseUpdateCheck(true, true);
                            labelCheckForUpdates.Text = DB_UPDATE_DOWNLOADING;
                        }
                        else
                        {
                            Analytics.LogEvent(Analytics.Event.DatabaseUpdateSkipped);
                            labelCheckForUpdates.Text = DB_UPDATE_CHECK;
                        }
                        break;
                    }
                    
                    case DBManagerService.DatabaseUpdateResponse.AppUpdateRequired:
                        await DisplayAlert(
                            "Card Database", 
                            "A database update is available, but your ElreFen app is out of date.  Please update the app through the store.", 
                            "OK");

                        labelCheckForUpdates.Text = DB_UPDATE_CHECK;
                        break;
                    
                    // Error and any response not listed above show the same connectivity message.
                    case DBManagerService.DatabaseUpdateResponse.Error:
                    default:
                        await DisplayAlert(
                            "Card Database", 
                            "Unable to check for a database update.  Are you connected to the Internet?", 
                            "OK");

                        labelCheckForUpdates.Text = DB_UPDATE_CHECK;
                        break;
                }
                
                // Reset only after the chosen dialog is dismissed, so the cell stays blocked for
                // the whole exchange.
                checkingUpdates = false;
            }
        }

        public void AutoUpdatePreferenceSelectionChanged(object sender, EventArgs e)
        {
            if (pickerAutoUpdatePreference.SelectedIndex != -1)
            {
                // The index maps straight to the enum, as set up in the constructor; for example,
                // index 1 gives Always.
                Settings.AutoUpdatePreference = (Settings.AutoUpdatePreferenceOptions)pickerAutoUpdatePreference.SelectedIndex;
            }
        }
		
        #endregion

        #region Data Privacy

        /// <summary>
        /// Opens the privacy policy in a popup web view built on mainPage and tagged with the
        /// Settings screen for analytics.
        /// </summary>
        public async void OnViewPrivacyPolicy(object sender, EventArgs e)
        {
            await new FalconUI.UI.Popup.WebViewPopup(
				new MainView.WebViewGeneric(
				    mainPage, 
				    "https://help.example/hc/en-us/articles/privacy-policy",
				    Analytics.Screen.Settings),
				"ElreFen Privacy Policy"
				).Show();
        }
        
	    /// <summary>
	    /// Opens the account deletion form in the same kind of popup; unlike the other handlers it
	    /// is private and is reached only through the tap gesture added in the constructor.
	    /// </summary>
	    private async void OnDeleteAccount(object sender, EventArgs e)
        {
            await new FalconUI.UI.Popup.WebViewPopup(
				new MainView.WebViewGeneric(
				    mainPage, 
				    "https://forms.example/delete-account",
				    Analytics.Screen.Settings),
				"Delete Account"
				).Show();
        }
        #endregion
    }
}
