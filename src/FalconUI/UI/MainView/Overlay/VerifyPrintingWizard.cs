/*
 * Builds the wizard step for choosing the card's printing variant. OnAppearingAsync fills the list
 * with the variants available for the card's printing and language. Selecting one loads the card
 * data with that variant, keeping printing, condition and language, then copies it into Card, logs
 * and advances with clickNext. The help link depends on the card's category.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.Utils;
using Garsania.UI.Controls;
using Garsania.UI.Popup;
using Xamarin.Forms;
using FalconUI.UI.Controls;

namespace FalconUI.UI.MainView.Overlay
{
    public class VerifyPrintingWizard : WizardViewBase
    {
        private readonly WizardListView listview;

        /// <summary>
        /// Counts the variants for the card's printing and language, returning 0 when the lookup
        /// gives null.
        /// </summary>
        public static async Task<int> NumPrintingsForCard(CardAsset card)
        {
            List<int> res = await CardInfoBuilder.GetVariantsForPrintingAndLanguage(card.PrintingId, card.LanguageId);
            return res == null ? 0 : res.Count;
        }

        public VerifyPrintingWizard(MainPage parent, CardAsset cardAsset, Action clickNext, Action clickBack, Action clickClose) : base(parent, cardAsset, clickBack, clickClose)
        {
        	labelTitle.Text = "Printing";
            labelSubtitle.Text = "SELECT YOUR PRINTING";
            labelDetails.Text = "Ensure the printing matches your card.";

            helpLinkBox.TitleText = "NOT SURE?";
            helpLinkBox.DetailText = "Learn more about printings.";

            // One category constant gets its own help article; every other category gets a shared
            // guide page.
            if(Card.CategoryId == CategoryUI.CATEGORY_POKEMON){
				helpLinkBox.HelpUrl = "https://help.cardshop.example/hc/en-us/articles/360025636074-What-are-the-rarities-of-Pok%C3%A9mon-MELROREN-cards-";
            }
            else{
				helpLinkBox.HelpUrl = "https://help.cardshop.example/hc/en-us/sections/200324907-Condition-Identification-and-Language-Guides";
            }

            listview = new WizardListView(){
            	HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0,20,0,0),
            };

            listview.ItemSelected += async (s, e) => {
                if((e.SelectedItem as WizardListView.WizardListViewItem) != null)
                {
                    // The chosen id fills the variant argument, so the printing id itself stays
                    // the same.
                    CardAsset selected = await CardAssetBuilder.LoadFromPrinting(this.Card.PrintingId, (e.SelectedItem as WizardListView.WizardListViewItem).Id, this.Card.ConditionId, this.Card.LanguageId);
                    // A null result leaves the card unchanged and the step in place.
                    if (selected != null)
                    {
                        this.Card.CloneFrom(selected);
                        Analytics.LogEvent(Analytics.Event.SellItemPrintingConfirmed);
                        if (clickNext != null)
                            clickNext();
                    }
                }
            };

            AddMainContent(listview);
        }

        /// <summary>
        /// Runs on each appearance, so the variant list follows the card's current printing and
        /// language; titles come from VariantUI for each returned id.
        /// </summary>
        public override async Task OnAppearingAsync()
        {
            List<int> results = await CardInfoBuilder.GetVariantsForPrintingAndLanguage(Card.PrintingId, Card.LanguageId);

            List<WizardListView.WizardListViewItem> list = new List<WizardListView.WizardListViewItem>();

            foreach (int id in results)
            {
                list.Add(new WizardListView.WizardListViewItem()
                {
                    Title = VariantUI.Get(id).Name,
                    Id = id,
                });
            }

            listview.ItemsSource = list;
        }
    }
}
