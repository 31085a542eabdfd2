/*
 * Builds the wizard step for choosing the card's language. The list starts empty and is filled in
 * OnAppearingAsync from the languages available for the card's printing. Selecting one loads the
 * card data for the same printing, variant and condition in that language, copies it into Card and
 * advances with clickNext.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garsania.UI.Controls;
using Xamarin.Forms;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.UI.Controls;
using Garsania.UI.Popup;
using FalconUI.Utils;

namespace FalconUI.UI.MainView.Overlay
{
    public class VerifyLanguageWizard : WizardViewBase
    {
        private readonly WizardListView listview;

        /// <summary>
        /// Counts the languages for the card's printing, returning 0 when the lookup gives null
        /// instead of a list.
        /// </summary>
        public static async Task<int> NumLanguagesForCard(CardAsset card)
        {
            List<int> res = await CardInfoBuilder.GetLanguagesForPrinting(card.PrintingId);
            return res == null ? 0 : res.Count;
        }

        public VerifyLanguageWizard(MainPage parent, CardAsset cardAsset, Action clickNext, Action clickBack, Action clickClose) : base(parent, cardAsset, clickBack, clickClose)
        {
        	labelTitle.Text = "Language";
            labelSubtitle.Text = "SELECT YOUR LANGUAGE";
            labelDetails.Text = "Ensure the language matches your card.";

            helpLinkBox.TitleText = "NOT SURE?";
            helpLinkBox.DetailText = "Learn more about languages.";
			helpLinkBox.HelpUrl = "https://help.cardshop.example/hc/en-us/articles/204524213-How-do-I-identify-Magic-The-Gathering-languages-";

            listview = new WizardListView(){
            	HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0,20,0,0),
            };

            listview.ItemSelected += async (s, e) => {
                if((e.SelectedItem as WizardListView.WizardListViewItem) != null)
                {
                    // The chosen language id goes in the last argument; printing, variant and
                    // condition come from the current card.
                    CardAsset selected = await CardAssetBuilder.LoadFromPrinting(this.Card.PrintingId, this.Card.VariantId, this.Card.ConditionId, (e.SelectedItem as WizardListView.WizardListViewItem).Id);
                    // On a null result the card stays as it was and the wizard does not advance.
                    if (selected != null)
                    {
                        this.Card.CloneFrom(selected);
                        Analytics.LogEvent(Analytics.Event.SellItemLanguageConfirmed);
                        if (clickNext != null)
                            clickNext();
                    }
                }
            };

            AddMainContent(listview);
        }

        /// <summary>
        /// Runs on each appearance and replaces the whole ItemsSource, so the list reflects the
        /// card's printing at that moment; titles come from LanguageUI for each returned id.
        /// </summary>
        public override async Task OnAppearingAsync()
        {
            List<int> results = await CardInfoBuilder.GetLanguagesForPrinting(Card.PrintingId);

            List<WizardListView.WizardListViewItem> list = new List<WizardListView.WizardListViewItem>();

            foreach (int id in results)
            {
                list.Add(new WizardListView.WizardListViewItem()
                {
                    Title = LanguageUI.Get(id).Name,
                    Id = id,
                });
            }

            listview.ItemsSource = list;
        }
    }
}
