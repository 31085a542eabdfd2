/*
 * Hides or shows the device status bar.
 */
namespace Garsania.UI.Platform
{
    public interface IStatusBar
    {
        void HideStatusBar();
        void ShowStatusBar();
    }
}
