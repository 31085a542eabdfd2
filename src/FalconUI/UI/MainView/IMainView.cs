/*
 * Lifecycle hooks for a main view: appearing, disappearing, hardware back and tab reselection.
 */
using System.Threading.Tasks;
using FalconDB.ViewModel;

namespace FalconUI.UI.MainView
{
    public interface IMainView
    {
        Task OnAppearingAsync();

        Task OnDisappearingAsync();

        bool OnHardwareBack();

        Task OnTabReselectedAsync();
    }
}
