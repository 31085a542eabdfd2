using Xamarin.Forms;
using NLog;
using FalconDB.ViewModel;
using FalconUI.Utils;
using Garsania.Utils;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using SolnoLin;
using System.Threading.Tasks;

namespace FalconUI.UI.MainView.Overlay
{
	public partial class CardDetailView : ContentView
	{
		private static Logger Log = LogManager.GetCurrentClassLogger();

		/// <param name="replacements">If there are no replacements found in the list, this function will return null. It is up to the calling function to decide to do anything in this case.</param>
		private string GetItemDetailDisplayString(string value, Dictionary<string, string> replacements)
		{
			bool foundReplacement = false;
			string result = null;
			if (!string.IsNullOrEmpty(value) && replacements != null && replacements.Count > 0)
			{
				// Tokens are %key% pairs with no % inside, so "%a%b%" matches "a" and leaves "b%".
				result = Regex.Replace(value, "%([^%]+)%", (match) =>
				{
					string key = match.Groups[1].Value;
					if (replacements.TryGetValue(key, out var replacementValue))
					{
						foundReplacement = true;
						return replacementValue;
					}

					// Unknown tokens are dropped rather than left as %key%, e.g. "%Rarity% %Foo%"
					// with only Rarity known becomes "Rare ".
					return string.Empty;
				});
			}
			else
			{
				Log.ReportError($"Invalid {(string.IsNullOrEmpty(value) ? "value" : "replacements")} when trying to build Item Details Display", new Dictionary<string, string>{
					{ "printingId", Card.PrintingId.ToString() }
				});
			}
			
			// Null is returned unless at least one %key% token matched a replacement key, so a
			// template whose tokens are all unknown yields null rather than an emptied string.
			if (foundReplacement)
			{
				// The replacement values may site inside permutation texts.  Remove the permutation code,
				// but leave the text.
				result = Regex.Replace(result, "<[^>]*>", string.Empty);
			}
			else
			{
				result = null;
			}

			return result;
		}

		private async Task<List<int>> FetchCustomersAlsoPurchasedAsync(int productId)
		{
			var alsoPurchasedList = new List<int>();

			// A null response or null results list leaves the returned list empty, never null.
			var result = await MelrorenApi.Instance.FetchCatalogProductsAlsoPurchased(productId, false);
			if (result != null && result.results != null)
			{
				foreach(var data in result.results)
				{
					alsoPurchasedList.Add(data.purchasedStoreProductId);
				}
			}
			return alsoPurchasedList;
		}

		private async void OnSimilarCardClicked(object sender, CardAssetEventArgs e)
		{
			// Logs both the card being viewed and the tapped card before the shop opens.
			Analytics.LogCardAlsoPurchasedClick(Card.Category.GameAbbreviation, Card.PrintingId, Card.MelrorenName, e.Card.PrintingId, e.Card.MelrorenName);
			await mainPage.OpenShopForCard(e.Card);
		}
	}
}
