/*
 * Lets the user request a password-reset link by email. The second constructor wires the buttons
 * and the entry's done action, and both send paths run OnSendEmailClicked. That method checks the
 * address locally, asks SignInService to send the link, and reports the result in an alert on the
 * parent page. The popup closes on success and stays open on failure so the user can retry.
 */
using Garsania.Services;
using Garsania.UI.Controls;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Garsania.UI.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPopup : CloseablePopup
    {
        /// <summary>
        /// Page whose DisplayAlert shows the outcome messages.
        /// </summary>
        private Xamarin.Forms.Page parent;

        public ForgotPasswordPopup()
        {
            InitializeComponent();
        }

        public ForgotPasswordPopup(Xamarin.Forms.Page parentPage, string initialEmail = "")
        {
            parent = parentPage;
            InitializeComponent();

            HasKeyboardOffset = false;
            buttonClose.Command = new Xamarin.Forms.Command(async () => await Close(true));

            entryEmail.Text = initialEmail;
            entryEmail.TextDoneAction = new Xamarin.Forms.Command(async () => await OnSendEmailClicked());
            buttonSend.Command = new Xamarin.Forms.Command(async () => await OnSendEmailClicked());
            buttonReturn.Command = new Xamarin.Forms.Command(async () => await Close(true));
        }

        protected override void OnAppearingAnimationEnd()
        {
            FalconUI.Utils.Analytics.ScreenChange(FalconUI.Utils.Analytics.Screen.UserForgotPassword);
            entryEmail.Focus();
            base.OnAppearingAnimationEnd();
        }

        protected async System.Threading.Tasks.Task OnSendEmailClicked()
        {
            // Starts the send button's wait animation; both branches below stop it before showing
            // their alert.
            buttonSend.IsAnimateWait = true;
            // Both checks return an error text, where null or empty means success, so the server
            // call runs only after local validation passes.
            string error = SignInPopup.ValidateEmailAddress(entryEmail.Text);

            if (string.IsNullOrEmpty(error))
            {
                error = await SignInService.SendForgotPassword(entryEmail.Text);
            }

            if (string.IsNullOrEmpty(error))
            {
                FalconUI.Utils.Analytics.LogEvent(FalconUI.Utils.Analytics.Event.UserSentForgotPasswordLink);
                buttonSend.IsAnimateWait = false;
                await parent.DisplayAlert("Email Sent", "We've emailed a link to reset your password to: " + System.Environment.NewLine + " " + entryEmail.Text + ".", "OK");
                await Close(true);
            }
            else
            {
                buttonSend.IsAnimateWait = false;
                // The error text is used as the alert title.
                await parent.DisplayAlert(error, "Please try again.", "OK");
            }
        }
    }
}
