using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace FalconUI.Styles
{
    /// <summary>
    /// A list row with buttons on each side that a swipe shows.
    /// </summary>
    public class SwipeCell : ViewCell
    {
        public ObservableCollection<Button> LeftContextActions { get; set; }
        public ObservableCollection<Button> RightContextActions { get; set; }
    }

    /// <summary>
    /// The bar beside a card row that shows when the card is foil.
    /// </summary>
    public class CardListFoilBar : BoxView
    {
        public static readonly BindableProperty DrawFoilBarProperty = BindableProperty.Create(nameof(DrawFoilBar), typeof(bool), typeof(CardListFoilBar), false,
            propertyChanged: (bindable, oldValue, newValue) => ((CardListFoilBar)bindable).IsVisible = (bool)newValue);

        public bool DrawFoilBar
        {
            get { return (bool)GetValue(DrawFoilBarProperty); }
            set { SetValue(DrawFoilBarProperty, value); }
        }
    }
}
