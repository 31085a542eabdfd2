/*
 * Opens a detail view for one card asset, asynchronously.
 */
using System.Threading.Tasks;
using FalconDB.ViewModel;
using Xamarin.Forms;

namespace FalconUI.UI.MainView
{
    public interface IDetailViewManager
    {
        Task OpenDetailViewAsync(CardAsset card);
    }
}
