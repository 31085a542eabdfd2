/*
 * Runs the sign-in popup. Buttons and the entries' done actions are wired to handlers that check
 * the email and password before calling SignInService.UserSignIn. An empty result closes the
 * popup, and any other text is shown as an alert on the parent page. The forgot-password flow
 * waits for its own popup to close before the sign-in screen is reported to Analytics again.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using FalconUI.Utils;
using Garsania.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text.RegularExpressions;

namespace Garsania.UI.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInPopup : CloseablePopup
    {
        /// <summary>
        /// Set only by the page-taking constructor. It hosts the alerts and the forgot-password
        /// popup.
        /// </summary>
        Page parent;

        static Regex basicEmailRegex = new Regex(@"^\S+@\S+\.\S+$", RegexOptions.Compiled);

        public SignInPopup()
        {
            InitializeComponent();
        }

        public SignInPopup(Page parentPage)
        {
            parent = parentPage;
            InitializeComponent();
            HasKeyboardOffset = false;

            buttonClose.Command = new Command(async () => await Close(true));

            // Done on the username moves to the password, and done on the password submits just
            // like the button.
            entryUsername.TextDoneAction = new Command(() => entryPassword.Focus());
            entryPassword.TextDoneAction = new Command(async () => await OnSignInClicked());

            buttonSignIn.Command = new Command(async () => await OnSignInClicked());
            buttonForgotPassword.Command = new Command(async () => await OnForgotPasswordClicked());
            buttonCreateAccount.Command = new Command(async () => await OnCreateAccountClicked());
        }

        protected override void OnAppearingAnimationEnd()
        {
            Analytics.ScreenChange(Analytics.Screen.UserSignIn);

            entryUsername.Focus();

            base.OnAppearingAnimationEnd();
        }

        protected async Task OnSignInClicked()
        {
            // The wait animation is turned off only on failure, since success closes the popup.
            buttonSignIn.IsAnimateWait = true;

            // validate input
            string validationMessage = ValidateEmailAddress(entryUsername.Text);
            // The password is checked only if the email passed, so the user sees one problem at a
            // time.
            if (string.IsNullOrEmpty(validationMessage))
                validationMessage = ValidatePassword(entryPassword.Text);

            // call service to sign in, if validation passes
            if (string.IsNullOrEmpty(validationMessage))
            {
                // An empty result means success, and any other text is shown to the user.
                validationMessage = await SignInService.UserSignIn(entryUsername.Text, entryPassword.Text);

                // Replaces this exact service text with a friendlier message.
                if (validationMessage == "Authentication failed")
                    validationMessage = "Invalid email or password.";
            }

            // process sign in service results
            if (string.IsNullOrEmpty(validationMessage))
            {
                await Close(true);
            }
            else
            {
                buttonSignIn.IsAnimateWait = false;
                await parent.DisplayAlert(validationMessage, "Please try again.", "OK");
            }
        }

        protected async Task OnForgotPasswordClicked()
        {
            Analytics.LogEvent(Analytics.Event.UserClickForgotPassword);

            try
            {
                var forgotPasswordPopup = new ForgotPasswordPopup(parent, entryUsername.Text);
                await forgotPasswordPopup.Show();
                await forgotPasswordPopup.PopupClosedTask;
            }
            finally
            {
                // In finally so the screen change is logged even if the child popup throws.
                Analytics.ScreenChange(Analytics.Screen.UserSignIn);
            }
        }

        /// <summary>
        /// Does nothing here, so subclasses must override it to offer account creation.
        /// </summary>
        protected virtual Task OnCreateAccountClicked()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null for a valid address and a user-facing message otherwise.
        /// </summary>
        public static string ValidateEmailAddress(string email)
        {
            string message = null;

            if (string.IsNullOrWhiteSpace(email))
            {
                message = "Your email cannot be blank.";
            }
            else if (!basicEmailRegex.IsMatch(email))
            {
                message = "Your email is invalid.";
            }
            return message;
        }

        protected static string ValidatePassword(string password)
        {
            string message = null;

            if (string.IsNullOrWhiteSpace(password))
            {
                message = "Your password cannot be blank.";
            }
            return message;
        }
    }
}
