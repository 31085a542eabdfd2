using System;
using System.Collections.Generic;
using System.Linq;
using FalconUI.Utils;
using FalconDB.ViewModel;
using Xamarin.Forms;
using System.ComponentModel;

namespace FalconUI.UI.Controls
{
	/// <summary>
	/// Simple card list with decrement, delete and increment swipe actions.  It is meant to
	/// be simple and the view is assumed to be constrained to a reasoable size that will
	/// not consume a lot of memory.
	///
	/// This list scanned will need to be bigger because after you add this item to your collection
	/// you may still want to edit the value (e.g. change the quantity or condition).
	///
	/// The CardList is managed outside of this view, this is simply used to present it to the user.
	///
	/// How to use:
	///
	/// Just create a CardListView, give it a source of data.  Data
	/// types are the normal FalconDB CardAsset.
	/// </summary>
	public class CardListView : ListView
	{
		// ---------- Public Api Methods (below) -- Can be called from any thread ---------- //

		/// <summary>
		/// This is the kind of row view that we want this (and perhaps all other) CardListView(s) to draw.
		/// </summary>
		public enum CardTemplate
		{
			MainView,
			SetSelectionView,
			SearchResultsView,
			SellSearchResultsView
		}

		/// <summary>
		/// Called to handle a swipe left to increment 4 of a given item (such as when scanning and making purchase).
		/// </summary>
		public void HandleIncrement4(CardAsset card)
		{
			// A null card is ignored and nothing is logged. The card's Category must be set, since
			// its game abbreviation is read for analytics.
			if (card != null)
			{
				// The event is logged before the quantity changes, so it is recorded even when the
				// card is already at a multiple of four.
				Analytics.LogCardEvent(Analytics.Event.CardSwipeIncrement4, Analytics.Screen.Unknown, card.MelrorenName, card.Category.GameAbbreviation);
				// Rounds up to the next multiple of four, always adding at least one: 0 becomes 4,
				// 3 becomes 4, 4 becomes 8, 7 becomes 8.
				card.Quantity = ((card.Quantity / 4) + 1) * 4;
			}
		}

		/// <summary>
		/// Called to handle a swipe left to increment a given item (such as when scanning and making purchase).
		/// </summary>
		public void HandleIncrement(CardAsset card)
		{
			if (card != null)
			{
				Analytics.LogCardEvent(Analytics.Event.CardSwipeIncrement, Analytics.Screen.Unknown, card.MelrorenName, card.Category.GameAbbreviation);
				card.Quantity++;
			}
		}

		/// <summary>
		/// Called to handle a swipe right to decrement a given card (such as making a sale); the
		/// card is removed from the list once its quantity reaches zero.
		/// </summary>
		public void HandleDecrement(CardAsset card)
		{
			// A card at zero is ignored and nothing is logged, so the quantity never goes below
			// zero.
			if (card != null && card.Quantity > 0)
			{
				Analytics.LogCardEvent(Analytics.Event.CardSwipeDecrement, Analytics.Screen.Unknown, card.MelrorenName, card.Category.GameAbbreviation);
				card.Quantity--;
				// Only the step that reaches zero removes the card; CardList must be set, or this
				// throws.
				if (card.Quantity == 0)
				{
					CardList.Remove(card);
				}
			}
		}

		/// <summary>
		/// Called to remove a given card from the list.
		/// </summary>
		public void HandleDelete(CardAsset card)
		{
			if (card != null)
			{
				Analytics.LogCardEvent(Analytics.Event.CardSwipeDelete, Analytics.Screen.Unknown, card.MelrorenName, card.Category.GameAbbreviation);
				// Removing a card that is not in the list does nothing, but the delete event is
				// still logged.
				CardList.Remove(card);
			}
		}

		// ---------- Bindable Properties ---------- //

		public static readonly BindableProperty CardListProperty =
			BindableProperty.Create("CardList", typeof(CardAssetList), typeof(CardListView), null, BindingMode.TwoWay);

		public CardAssetList CardList
		{
			get => (CardAssetList)GetValue(CardListProperty);
			set => SetValue(CardListProperty, value);
		}


		/// <summary>
		/// The change callback is empty, so changing the template does not redraw anything by
		/// itself.
		/// </summary>
		public static readonly BindableProperty CardTemplateViewProperty =
			BindableProperty.Create("CardTemplateView", typeof(CardTemplate), typeof(CardListView), CardTemplate.MainView, BindingMode.TwoWay, null,
									(bindable, oldValue, newValue) =>
									{
									});

		public CardTemplate CardTemplateView
		{
			get => (CardTemplate)GetValue(CardTemplateViewProperty);
			set => SetValue(CardTemplateViewProperty, value);
		}

		// ---------- Instance Methods ---------- //

		public CardListView()
		{
		}

		/// <summary>
		/// Called to trigger the scroll of the list to the end, this is
		/// expected to be called when we know we've added a new item from our
		/// scanning code.
		/// </summary>
		public void ScrollToEnd(CardAsset item)
		{
			// The item is not passed on; handlers only learn that a scroll to the end was asked
			// for.
			ScrollListToEnd?.Invoke(this, new EventArgs());
		}

		// ---------- Events ---------- //

		/// <summary>
		/// Called when the list is asked to scroll to the end -- currently done when a new item
		/// is added to the list.
		/// </summary>
		public event EventHandler<EventArgs> ScrollListToEnd;

		/// <summary>
		/// Called when the user selects a card, the item that was selected is returned.
		/// </summary>
		public event EventHandler<SelectedItemChangedEventArgs> CardSelected;
		/// <summary>
		/// Lets the row handling raise CardSelected from outside, since the event can only be
		/// invoked inside this class.
		/// </summary>
		public void FireCardSelected(SelectedItemChangedEventArgs e) => CardSelected?.Invoke(this, e);
	}
}
