/*
 * Builds the "You" tab: a grouped list of account, options and help rows whose contents follow the
 * current sign-in state, with custom group headers. ResetActionList rebuilds the three groups from
 * the sign-in service's state and replaces the list's source. It runs at construction, each time
 * the view appears, after the sign-in popup closes, and on the main thread when a sign-in or
 * store-info flag is raised while the view is shown. Selecting a row clears the selection and runs
 * that row's command. Most commands return at once while the parent page's UIBusy flag is set,
 * hold it while their popup is open, and clear it in a finally block after reporting the You
 * screen to analytics.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using FalconUI.UI.Popup;

using Analytics = FalconUI.Utils.Analytics;
using Settings = FalconUI.Utils.Settings;
using FontAwesomeLabel = Garsania.UI.Controls.FontAwesomeLabel;
using RoundedFillButton = Garsania.UI.Controls.RoundedFillButton;


namespace FalconUI.UI.MainView
{
    public partial class YouView : ContentView, IMainView
    {
        /// <summary>
        /// One group of rows plus its header data: the template selector reads IsLoginHeader,
        /// ShowLoginButton and UserBusySigningIn to pick a header look, while Title and
        /// LoginButtonCommand reach the header through its binding context.
        /// </summary>
        private class YouViewItemsList : ObservableCollection<YouViewListItem>
        {
            public string Title { get; set; }

            public bool IsLoginHeader { get; set; }
            public bool ShowLoginButton { get; set; }
            public bool UserBusySigningIn { get; set; }
            public Command LoginButtonCommand { get; set; }
        }

        /// <summary>
        /// One row; Action runs when the row is selected and may be null, as for the "Logging
        /// in..." row, in which case selecting the row does nothing.
        /// </summary>
        private class YouViewListItem
        {
            public string Name { get; set; }
            public string Icon { get; set; }
            public Command Action { get; set; }
        }

        /// <summary>
        /// Parent page that owns the shared UIBusy flag and is used for alerts, popups and
        /// settings; set before the list is first built.
        /// </summary>
        private MainPage mainPage;

        //------------------------------------------
        // MARK: - CONTRUCTOR
        //------------------------------------------

        public YouView(MainPage parent)
        {
            mainPage = parent;
            InitializeComponent();

            // Group headers are chosen per group by the selector below.
            listviewActions.GroupHeaderTemplate = new HeaderTemplateSelector();

            ResetActionList();
        }

        //------------------------------------------
        // MARK: - INITIALIZATION / UPDATE
        //------------------------------------------

        public class HeaderTemplateSelector : DataTemplateSelector
        {
            // One template for each look of the header, made once: the list keeps every template
            // it is given, and a list on Android takes no more than 20.
            readonly DataTemplate[] loginHeaderTemplates = new DataTemplate[4];
            /// <summary>
            /// One header look shared by every group that is not the login group, built on first
            /// use.
            /// </summary>
            DataTemplate titleHeaderTemplate;

            /// <summary>
            /// Anything that is not a YouViewItemsList gets null, meaning no template from this
            /// selector.
            /// </summary>
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                if (item is YouViewItemsList section)
                {
                    if (section.IsLoginHeader)
                    {
                        // The lambda captures the section's two look values, and the title and
                        // command come from the header's binding context.
                        bool showLoginButton = section.ShowLoginButton, userBusySigningIn = section.UserBusySigningIn;
                        // The two flags pack into a slot from 0 to 3: a shown button adds 1 and
                        // sign-in in progress adds 2. For example, signed out while a sign-in is
                        // running gives 1 + 2 = 3. The ??= builds each look only the first time
                        // its slot is asked for.
                        return loginHeaderTemplates[(showLoginButton ? 1 : 0) + (userBusySigningIn ? 2 : 0)] ??= new DataTemplate(() =>
                        {
                            ContentView resultView = new ContentView() { BackgroundColor = Color.FromRgb(75, 133, 228) };
                            // Signed out shows a login button; signed in shows the bound welcome
                            // title instead.
                            if (showLoginButton)
                            {
                                resultView.Padding = new Thickness(50, 5, 50, 5);

                                RoundedFillButton loginButton = new RoundedFillButton();
                                loginButton.AutomationId = "signinButtonLogin";
                                loginButton.ButtonFillColor = Color.FromRgb(119, 155, 222);
                                loginButton.BorderColor = Color.FromRgb(165, 189, 232);
                                loginButton.CornerRadius = 22;
                                loginButton.Text = FontAwesomeLabel.FAUserCircle + " Log In";
                                loginButton.UseSolidFont = false;
                                loginButton.TextColor = Color.White;
                                // The wait animation is fixed when the template is built, so a
                                // change in sign-in progress only shows once a rebuilt group
                                // selects the other slot.
                                loginButton.IsAnimateWait = userBusySigningIn;
                                // Binding by name to the group's LoginButtonCommand lets each
                                // rebuild's new command reach a reused template.
                                loginButton.SetBinding(RoundedFillButton.CommandProperty, "LoginButtonCommand");
                                resultView.Content = loginButton;
                            }
                            else
                            {
                                Label titleLabel = new Label()
                                {
                                    HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                                    VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                                    FontSize = 18,
                                    TextColor = Color.White,
                                };
                                titleLabel.SetBinding(Label.TextProperty, "Title");
                                resultView.Content = titleLabel;
                            }

                            return new ViewCell { View = resultView };
                        });
                    }
                    else
                    {
                        // Left-aligned white title on black, padded from the left.
                        return titleHeaderTemplate ??= new DataTemplate(() =>
                        {
                            Label titleLabel = new Label()
                            {
                                HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                                FontSize = 18,
                                TextColor = Color.White,
                            };
                            titleLabel.SetBinding(Label.TextProperty, "Title");

                            return new ViewCell
                            {
                                View = new ContentView
                                {
                                    Padding = new Thickness(30, 0, 0, 5),
                                    BackgroundColor = Color.Black,
                                    Content = titleLabel
                                }
                            };
                        });
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Reads the sign-in service's properties afresh on each call and builds the groups in
        /// order. The account group always comes first; when signed out it has no rows, only the
        /// login header. Assigning a new ItemsSource replaces the old groups as a whole.
        /// </summary>
        private void ResetActionList()
        {
            YouViewItemsList accountPanel = new YouViewItemsList()
            {
                Title = (Garsania.Services.SignInService.IsSignedIn) ? "Welcome, " + Settings.SignInUsername + "!" : "Login",
                IsLoginHeader = true,
                ShowLoginButton = !Garsania.Services.SignInService.IsSignedIn,
                UserBusySigningIn = Garsania.Services.SignInService.UserIsSigningIn,
                LoginButtonCommand = new Command(async () => await OnSignInClick())
            };

            if (Garsania.Services.SignInService.IsSignedIn)
            {
                accountPanel.Add(new YouViewListItem()
                {
                    Name = "Account",
                    Icon = FontAwesomeLabel.FAUserCircle,
                    Action = new Command(async () => await OnAccountClick())
                });
                // Until the initial login task has finished, one placeholder row with no icon and
                // no action stands in for the credit and store rows.
                if (!Garsania.Services.SignInService.InitialLoginComplete.Task.IsCompleted)
                {
                    // still logging in
                    accountPanel.Add(new YouViewListItem()
                    {
                        Name = "Logging in..."
                    });
                }
                else
                {
                    if (Garsania.Services.SignInService.UserInfo != null)
                    {
                        accountPanel.Add(new YouViewListItem()
                        {
                            Name = "Store Credit: $" + Garsania.Services.SignInService.UserInfo.storeCreditBalance.ToString("#,##0.00"),
                            Icon = FontAwesomeLabel.FATreasureChest,
                            Action = new Command(async () => await OnStoreCreditClick())
                        });
                    }

                    // Store info decides the seller row: live sellers get their store name and
                    // level, others with a store get a warning row, and no store info offers
                    // registration.
                    if (Garsania.Services.SignInService.StoreInfo != null)
                    {
                        if (Garsania.Services.SignInService.IsLiveSeller)
                        {
                            accountPanel.Add(new YouViewListItem()
                            {
                                Name = Garsania.Services.SignInService.StoreInfo.name + ": " + Garsania.Services.SignInService.StoreInfo.level + " Seller",
                                Icon = FontAwesomeLabel.FAUsdCircle,
                                Action = new Command(async () => await OnSellerInfoClick())
                            });
                        }
                        else
                        {
                            accountPanel.Add(new YouViewListItem()
                            {
                                Name = "Seller Inventory Not Live",
                                Icon = FontAwesomeLabel.FAExclamationTriangle,
                                Action = new Command(async () => await OnSellerIssueClick())
                            });
                        }
                    }
                    else
                    {
                        accountPanel.Add(new YouViewListItem()
                        {
                            Name = "Start Selling",
                            Icon = FontAwesomeLabel.FAUsdCircle,
                            Action = new Command(async () => await OnStartSellingClick())
                        });
                    }
                }
                // While signed in, Sign Out is always the last account row, even while the initial
                // login is still running.
                accountPanel.Add(new YouViewListItem()
                {
                    Name = "Sign Out",
                    Icon = FontAwesomeLabel.FASignOut,
                    Action = new Command(async () => await OnSignOutClick())
                });
            }

            YouViewItemsList optionsPanel = new YouViewItemsList()
            {
                Title = "Options"
            };
            optionsPanel.Add(new YouViewListItem()
            {
                Name = "List Entry Options",
                Icon = FontAwesomeLabel.FAClipboardList,
                Action = new Command(async () => await OnListEntryOptionsClick())
            });
            optionsPanel.Add(new YouViewListItem()
            {
                Name = "Settings",
                Icon = FontAwesomeLabel.FACog,
                Action = new Command(async () => await OnSettingsClick())
            });

            YouViewItemsList helpPanel = new YouViewItemsList()
            {
                Title = "Help"
            };
            helpPanel.Add(new YouViewListItem()
            {
                Name = "Leave Feedback",
                Icon = FontAwesomeLabel.FAEnvelope,
                Action = new Command(async () => await OnSendFeedbackClick())
            });

            helpPanel.Add(new YouViewListItem()
            {
                Name = "Get Help",
                Icon = FontAwesomeLabel.FAQuestionCircle,
                Action = new Command(() => OnGetHelpClick())
            });

            // The order of this list is the order of the groups on screen: account, options, help.
            listviewActions.ItemsSource = new List<YouViewItemsList>() { accountPanel, optionsPanel, helpPanel };
        }

        //------------------------------------------
        // MARK: - PUBLIC INTERFACE
        //------------------------------------------

        public Task OnAppearingAsync()
        {
            // Rebuilding here picks up any sign-in or store change made while the tab was hidden.
            ResetActionList();

            // listen for sign in
            Garsania.Services.MessageService.OnFlagRaised += OnFlagRaised;

            return Task.CompletedTask;
        }

        public Task OnDisappearingAsync()
        {
            Garsania.Services.MessageService.OnFlagRaised -= OnFlagRaised;

            return Task.CompletedTask;
        }

        public bool OnHardwareBack()
        {
            return false;
        }

        public Task OnTabReselectedAsync()
        {
            return Task.CompletedTask;
        }

        //------------------------------------------
        // MARK: - SIGNIN UPDATES
        //------------------------------------------

        private void OnFlagRaised(Garsania.Services.MessageService.Events eventType, Garsania.Services.MessageService.FlagRaisedEventArgs e)
        {
            // Only these two events rebuild the list; any other event is left unhandled here.
            if (eventType == Garsania.Services.MessageService.Events.UserSignInChanged || eventType == Garsania.Services.MessageService.Events.StoreInfoChanged)
            {
                // update list of options based on sign status
                Device.BeginInvokeOnMainThread(ResetActionList);

                // Marked handled only for the events this view acted on.
                e.Handled = true;
            }
        }

        //------------------------------------------
        // MARK: - EVENT HANDLERS
        //------------------------------------------

        private void OnActionSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem raises this handler again with null, which the type test
            // skips, so an action never runs twice for one tap.
            if (e.SelectedItem is YouViewListItem action)
            {
                listviewActions.SelectedItem = null;    // since we deal with it here, don't show highlight
                // The sender is passed as the command parameter, which none of these commands
                // read.
                action.Action?.Execute(sender);
            }
        }

        /// <summary>
        /// Returns at once if another action already holds UIBusy. Otherwise sets it and waits for
        /// the popup to open and then to close, so the flag stays set for the whole time the
        /// account page is shown. The finally block restores the screen report and the flag even if
        /// the popup throws.
        /// </summary>
        private async Task OnAccountClick()
        {
            if (mainPage.UIBusy)
            {
                return;
            }
            try
            {
                mainPage.UIBusy = true;
                Analytics.ScreenChange(Analytics.Screen.Account); // not automatically captured because viewing webpage

                AccountView view = new AccountView(mainPage);
                WebViewPopup accountPopup = new WebViewPopup(view, "Account");
                await accountPopup.Show();
                // Show completes once the popup is displayed; awaiting PopupClosedTask is what
                // keeps UIBusy set until the user closes it.
                await accountPopup.PopupClosedTask;
            }
            finally
            {
                Analytics.ScreenChange(Analytics.Screen.You); // back to You screen, which may not cause start of new Activity so won't get event otherwise
                mainPage.UIBusy = false;
            }
        }

        /// <summary>
        /// Same guarded popup flow as OnAccountClick, showing the store credit page and reporting
        /// the Account screen while it is open.
        /// </summary>
        private async Task OnStoreCreditClick()
        {
            if (mainPage.UIBusy)
            {
                return;
            }
            try
            {
                mainPage.UIBusy = true;
                Analytics.ScreenChange(Analytics.Screen.Account); // not automatically captured because viewing webpage

                StoreCreditView view = new StoreCreditView(mainPage);
                WebViewPopup storeCreditPopup = new WebViewPopup(view, "Store Credit");
                await storeCreditPopup.Show();
                await storeCreditPopup.PopupClosedTask;
            }
            finally
            {
                Analytics.ScreenChange(Analytics.Screen.You); // back to You screen, which may not cause start of new Activity so won't get event otherwise
                mainPage.UIBusy = false;
            }
        }

        /// <summary>
        /// Same guard and popup flow; nothing is reported on opening, only the You screen on close.
        /// </summary>
        private async Task OnListEntryOptionsClick()
        {
            if (mainPage.UIBusy)
            {
                return;
            }
            try
            {
                mainPage.UIBusy = true;
                var entryOptionsPopup = new ListEntryOptionsPopup();
                await entryOptionsPopup.Show();
                await entryOptionsPopup.PopupClosedTask;
            }
            finally
            {
                Analytics.ScreenChange(Analytics.Screen.You);
                mainPage.UIBusy = false;
            }
        }

        /// <summary>
        /// Hands off to the parent page without touching UIBusy.
        /// </summary>
        private async Task OnSettingsClick()
        {
            await mainPage.OpenSettingsAsync();
        }

        /// <summary>
        /// Runs the guarded sign-in popup. After it closes, the finally block logs the outcome from
        /// the service's current state, so a cancelled sign-in is logged as not signed in. It then
        /// clears UIBusy and rebuilds the list to show the result.
        /// </summary>
        private async Task OnSignInClick()
        {
            if (mainPage.UIBusy)
            {
                return;
            }
            try
            {
                mainPage.UIBusy = true;
                FalconSignInPopup signinPopup = new FalconSignInPopup(mainPage);
                await signinPopup.Show();
                await signinPopup.PopupClosedTask;
            }
            finally
            {
                Analytics.LogSignInAnalyticsEvent(Analytics.Screen.You, Garsania.Services.SignInService.IsSignedIn, Garsania.Services.SignInService.IsLiveSeller);

                Analytics.ScreenChange(Analytics.Screen.You); // back to You screen, which may not cause start of new Activity so won't get event otherwise
                mainPage.UIBusy = false;
                // Runs after UIBusy is cleared and even if the popup threw, so the header always
                // matches the final sign-in state.
                ResetActionList();
            }
        }

        private async Task OnSignOutClick()
        {
            if (mainPage.UIBusy)
            {
                return;
            }
            try
            {
                // UIBusy is only set after the user confirms; choosing Cancel skips all sign-out
                // work, though the finally block still reports the screen and clears the flag.
                if (await mainPage.DisplayAlert("Sign Out", "Are you sure you want to sign out?", "Sign Out", "Cancel"))
                {
                    mainPage.UIBusy = true;

                    FalconSignOutPopup signoutPopup = new FalconSignOutPopup(mainPage);
                    await signoutPopup.Show();
                    await signoutPopup.PopupClosedTask;

                    // The sign-out call runs after the sign-out popup has closed; a non-empty
                    // returned message is treated as an error and shown to the user.
                    string msg = await Garsania.Services.SignInService.UserSignOut();
                    Analytics.LogSignOutAnalyticsEvent(Analytics.Screen.You, Garsania.Services.SignInService.IsSignedIn, Garsania.Services.SignInService.IsLiveSeller);

                    if (!string.IsNullOrEmpty(msg))
                    {
                        // show error from web api
                        await mainPage.DisplayAlert("Sign Out Error", msg, "OK");
                    }
                }
            }
            finally
            {
                Analytics.ScreenChange(Analytics.Screen.You); // back to You screen, which may not cause start of new Activity so won't get event otherwise
                mainPage.UIBusy = false;
            }
        }

        /// <summary>
        /// Seller actions log their own analytics event and return the seller admin task directly,
        /// without the UIBusy guard.
        /// </summary>
        private Task OnStartSellingClick()
        {
            Analytics.LogEvent(Analytics.Event.UserStartSellingClick);
            return SellerAdmin.ShowSellerRegistration(mainPage, Analytics.Screen.You, false);
        }

        private Task OnSellerIssueClick()
        {
            Analytics.LogEvent(Analytics.Event.UserSellerIssueClick);
            // Opens the same seller admin page as OnSellerInfoClick; only the logged event
            // differs.
            return SellerAdmin.ShowSellerAdmin(mainPage, Analytics.Screen.You, false);
        }

        private Task OnSellerInfoClick()
        {
            Analytics.LogEvent(Analytics.Event.UserSellerAdminClick);
            return SellerAdmin.ShowSellerAdmin(mainPage, Analytics.Screen.You, false);
        }

        /// <summary>
        /// Same guarded popup flow, reporting the Feedback screen while the feedback page is open.
        /// </summary>
        private async Task OnSendFeedbackClick()
        {
            if (mainPage.UIBusy)
            {
                return;
            }
            try
            {
                mainPage.UIBusy = true;
                Analytics.ScreenChange(Analytics.Screen.Feedback); // not automatically captured because viewing webpage

                var view = new FeedbackView(mainPage);
                var feedbackPopup = new WebViewPopup(view, "Send Feedback");
                await feedbackPopup.Show();
                await feedbackPopup.PopupClosedTask;
            }
            finally
            {
                Analytics.ScreenChange(Analytics.Screen.You); // back to You screen, which may not cause start of new Activity so won't get event otherwise
                mainPage.UIBusy = false;
            }
        }

        private void OnGetHelpClick()
        {
            // The returned task is discarded, so the handler returns without waiting for the link
            // to open.
            _ = Launcher.OpenAsync(new Uri(
                "https://help.elrefen.com/hc/en-us/articles/115009674788"));
        }
    }
}
