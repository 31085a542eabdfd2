/*
 * Copies plain text to the system clipboard and reads text from it, through the application
 * context's ClipboardManager.
 */
using Android.App;
using Android.Content;
using Garsania.UI.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(Garsania.Android.Platform.Clipboard))]
namespace Garsania.Android.Platform
{
    public class Clipboard : IClipboard
    {
        public Clipboard()
        {
        }

        public void CopyToClipboard(string text)
        {
            ClipboardManager clipboard = (ClipboardManager)Application.Context.GetSystemService(Context.ClipboardService);
            ClipData clip = ClipData.NewPlainText("ElreFen", text);
            clipboard.PrimaryClip = clip;
        }

        public string PasteFromClipboard()
        {
            string clipboardText = "";
            ClipboardManager clipboard = (ClipboardManager)Application.Context.GetSystemService(Context.ClipboardService);
            // Takes only the first item; an empty clipboard leaves this null, and the method then
            // returns an empty string.
            ClipData.Item clip = clipboard.PrimaryClip?.GetItemAt(0);

            if (clip != null)
            {
                // CoerceToText also turns non-text items such as URIs into a text form.
                clipboardText = clip.CoerceToText(Application.Context);
            }
            return clipboardText;
        }
    }
}
