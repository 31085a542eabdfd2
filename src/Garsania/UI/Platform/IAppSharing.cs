/*
 * Shares a piece of text through the platform.
 */
namespace Garsania.UI.Platform
{
    public interface IAppSharing
    {
        void Share(string text);
    }
}
