/*
 * Label whose text and color show the condition picked by ConditionId: setting the id looks the
 * condition up and copies its short name and color onto the label, while the constructor applies
 * the default category's default condition.
 */
using Xamarin.Forms;
using FalconDB.ViewModel;
using Factory = FalconDB.ViewModel.Factory;

namespace FalconUI.UI.Controls
{
	/// <summary>
	/// Label that shows the short name of a card's condition, in the condition's color.
	/// </summary>
	public class CardListCondition : Label
	{
		/// <summary>
		/// Must stay above ConditionIdProperty, since static initializers run in textual order and
		/// the property's default value reads this field.
		/// </summary>
		private static int DEFAULT_CONDITION_ID = Factory.ConditionUI.GetDefaultForCategory(Factory.CategoryUI.GetDefault().Id).Id;

		public static BindableProperty ConditionIdProperty =
			BindableProperty.Create("ConditionId", typeof(int), typeof(CardListCondition), DEFAULT_CONDITION_ID, BindingMode.TwoWay, null,
									(bindable, oldValue, newValue) =>
									{
										CardListCondition conditionLabel = (CardListCondition)bindable;
										// The lookup result is cast to ProductCondition, so the
										// new id must resolve to one.
										ProductCondition condition = (ProductCondition)Factory.ConditionUI.Get((int)newValue);
										conditionLabel.Text = condition.ShortName;
										conditionLabel.TextColor = condition.Color;
									});
		public int ConditionId
		{
			get => (int)GetValue(ConditionIdProperty);
			set => SetValue(ConditionIdProperty, value);
		}

		public CardListCondition()
		{
			// Applied directly because the property-changed callback does not fire for the default
			// value.
			ProductCondition condition = (ProductCondition)Factory.ConditionUI.Get(DEFAULT_CONDITION_ID);
			Text = condition.ShortName;
			TextColor = condition.Color;
			FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			HorizontalTextAlignment = TextAlignment.Start;
			HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false);
			VerticalTextAlignment = TextAlignment.Center;
			VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false);
		}
	}
}
