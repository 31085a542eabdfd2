/*
 * Builds the wizard step that lists the conditions available for the card's category, each with
 * its colored circle, and applies the chosen one. On selection it loads the card data for the same
 * printing, variant and language with the chosen condition id. It then copies that data into Card
 * with CloneFrom, logs the confirmation and calls clickNext.
 */
using System;
using System.Collections.Generic;
using Garsania.UI.Controls;
using FalconDB.ViewModel;
using FalconDB.ViewModel.Factory;
using FalconUI.UI.Controls;
using Garsania.UI.Popup;
using FalconUI.Utils;
using Xamarin.Forms;

namespace FalconUI.UI.MainView.Overlay
{
	public class VerifyConditionWizard : WizardViewBase
	{
		public VerifyConditionWizard(MainPage parent, CardAsset cardAsset, Action clickNext, Action clickBack, Action clickClose)
        : base(parent, cardAsset, clickBack, clickClose)
        {
			labelTitle.Text = "Condition";
            labelSubtitle.Text = "SELECT YOUR CONDITION";
            labelDetails.Text = "Review your card for flaws or defects.";

            helpLinkBox.TitleText = "FEELING STUCK?";
            helpLinkBox.DetailText = "Learn how to condition cards.";
			helpLinkBox.HelpUrl = "https://help.cardshop.example/hc/en-us/articles/221430307-How-can-I-tell-what-condition-a-card-is-in-";

            // The list is built once here from the category, so it does not change while this step
            // exists.
            List<ProductCondition> availableConditions = ConditionUI.GetForCategory(Card.CategoryId);

            List<WizardListView.WizardListViewItem> list = new List<WizardListView.WizardListViewItem>();
            foreach(ProductCondition cond in availableConditions)
            {
                list.Add(new WizardListView.WizardListViewItem(){
                    FAIcon = FontAwesomeLabel.FACircle,
                    IconColor = cond.Color,
                    Title = cond.Name,
                    Id = cond.Id,
                });
            }

            WizardListView listview = new WizardListView(){
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0,20,0,0),
                ItemsSource = list,
            };

            listview.ItemSelected += async (s, e) => {
                if((e.SelectedItem as WizardListView.WizardListViewItem) != null)
                {
                    // The argument order is printing, variant, condition, language; only the
                    // condition is replaced here.
                    CardAsset selected = await CardAssetBuilder.LoadFromPrinting(this.Card.PrintingId, this.Card.VariantId, (e.SelectedItem as WizardListView.WizardListViewItem).Id, this.Card.LanguageId);
                    // A null result leaves the card unchanged and the step in place, with nothing
                    // logged.
                    if (selected != null)
                    {
                        this.Card.CloneFrom(selected);
                        Analytics.LogEvent(Analytics.Event.SellItemConditionConfirmed);
                        if (clickNext != null)
                            clickNext();
                    }
                }
            };

			AddMainContent(listview);
        }
	}
}
