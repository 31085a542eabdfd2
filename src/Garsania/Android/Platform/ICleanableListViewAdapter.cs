/*
 * Adapter wrapper that exposes its list adapter and can drop its event subscriptions.
 */
using Android.Widget;

namespace Garsania.Android.Platform
{
    public interface ICleanableListViewAdapter
    {
        void ClearEventSubscriptions();

        IListAdapter Adapter { get; }
    }
}
