/*
 * Subclasses Entry with no added members, giving it a separate type.
 */
using Xamarin.Forms;

namespace Garsania.UI.Controls
{
	public class CustomEntry : Entry
	{
		public CustomEntry ()
		{
		}
	}
}
