/*
 * Copies text to the clipboard and reads text back from it.
 */
namespace Garsania.UI.Platform
{
    public interface IClipboard
    {
        void CopyToClipboard(string text);

        string PasteFromClipboard();
    }
}
