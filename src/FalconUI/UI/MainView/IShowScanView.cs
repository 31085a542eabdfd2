/*
 * Lets a caller asynchronously bring up the scan view.
 */
using System.Threading.Tasks;

namespace FalconUI.UI.MainView
{
    public interface IShowScanView
    {
        Task ShowScanViewAsync();
    }
}
