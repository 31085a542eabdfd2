/*
 * Holds shared safe-area insets, which SetSafeInsetsFromPage sets to zero on every side.
 */
using Xamarin.Forms;

namespace Garsania.UI.Controls
{
	public static class SafeArea
	{
		public static Thickness SafeInsets { get; private set; }

		public static void SetSafeInsetsFromPage(Page page) 
        {
			SafeInsets = new Thickness(0, 0, 0, 0);
		}
	}
}
