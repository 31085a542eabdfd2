/*
 * Builds the card detail overlay in code as one scrolling vertical stack of sections, binding
 * labels and buttons to view-model property names and wiring the art-loaded and pricing-tab
 * handlers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Garsania.UI.Controls;
using FalconUI.UI.Controls;

namespace FalconUI.UI.MainView.Overlay
{
    public partial class CardDetailView : ContentView
    {
        ScrollView scrollView;
        BoxView iOSPaddingBox;
        RoundedOutlineButton buttonClose;
        Label labelCardName, labelPriceEach, labelPricingProviderEach, labelPriceAtQuantity, labelQuantity, labelQuantityInInventory;
        FallbackImage imageArtClip;
        RoundedFillButton setSelectionButton, buttonShop, buttonSell;
        RoundedFillButtonPicker pickerVariant, pickerCondition, pickerLanguage;
        CircularButtonControl buttonDecreaseQuantity, buttonIncreaseQuantity;
        Garsania.UI.Controls.TabBar pricingProviderTabs;
        LoadingIndicatorDots loadingIndicator;
        StackLayout stackItemDetails;
        ShopSimilarScroller scrollerAlsoPurchased;

        /// <summary>
        /// Colors resolve from this view's Resources first and otherwise from the application's.
        /// Each named field is registered in a name scope, reusing an existing one, and gets that
        /// name as its StyleId only if none is set.
        /// </summary>
        private void InitializeComponent()
        {
            Color ResourceColor(string key)
            {
                if (Resources != null && Resources.TryGetValue(key, out var localValue))
                    return (Color)localValue;
                return (Color)Application.Current.Resources[key];
            }

            double LabelFontSize(NamedSize size) => Device.GetNamedSize(size, typeof(Label));

            BackgroundColor = ResourceColor("TCGblack");

            scrollView = new ScrollView { Orientation = ScrollOrientation.Vertical };

            var stackContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            iOSPaddingBox = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 0
            };
            stackContent.Children.Add(iOSPaddingBox);

            buttonClose = new RoundedOutlineButton
            {
                AutomationId = "detailsButtonClose",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = 50,
                WidthRequest = 100,
                LabelHorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 0, 0)
            };
            buttonClose.SetValue(RoundedBorderButtonBase.TextProperty, "x");
            buttonClose.UseSolidFont = false;
            buttonClose.TextColor = Color.White;
            buttonClose.FontSize = 18;
            buttonClose.SetValue(RoundedBorderButtonBase.ButtonFillColorProperty, Color.Transparent);
            buttonClose.SetValue(RoundedBorderButtonBase.BorderColorProperty, Color.Transparent);
            stackContent.Children.Add(buttonClose);

            var gridArt = new Grid
            {
                HeightRequest = 250,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            loadingIndicator = new LoadingIndicatorDots
            {
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Fill
            };
            loadingIndicator.DotColor = ResourceColor("TCGmediumGrey");
            gridArt.Children.Add(loadingIndicator);

            imageArtClip = new FallbackImage
            {
                AutomationId = "detailsImageArtCrop",
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            imageArtClip.Aspect = Aspect.AspectFill;
            imageArtClip.Success += OnArtClipLoadingSuccess;
            gridArt.Children.Add(imageArtClip);
            stackContent.Children.Add(gridArt);

            var labelInventoryOverview = new Label
            {
                AutomationId = "detailsLabelInventoryOverview",
                Margin = new Thickness(12, 20, 0, 10),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Your Inventory Overview",
                FontSize = LabelFontSize(NamedSize.Large),
                TextColor = Color.White
            };
            stackContent.Children.Add(labelInventoryOverview);

            var gridCardDetails = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(2, 0, 2, 0)
            };
            gridCardDetails.BackgroundColor = ResourceColor("TCGdarkestGrey");
            gridCardDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            gridCardDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            gridCardDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(67) });
            gridCardDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(52) });
            gridCardDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridCardDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridCardDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var gridNameQuantity = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            Grid.SetRow(gridNameQuantity, 1);
            Grid.SetColumn(gridNameQuantity, 0);
            Grid.SetColumnSpan(gridNameQuantity, 3);
            gridNameQuantity.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridNameQuantity.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            gridNameQuantity.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            gridNameQuantity.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            labelCardName = new Label
            {
                AutomationId = "detailsLabelCardName",
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(labelCardName, 0);
            labelCardName.SetBinding(Label.TextProperty, "MelrorenName");
            labelCardName.LineBreakMode = LineBreakMode.TailTruncation;
            labelCardName.FontSize = LabelFontSize(NamedSize.Medium);
            labelCardName.TextColor = Color.White;
            gridNameQuantity.Children.Add(labelCardName);

            buttonDecreaseQuantity = new CircularButtonControl
            {
                AutomationId = "detailsButtonDecreaseQuantity",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(buttonDecreaseQuantity, 1);
            buttonDecreaseQuantity.SetValue(CircularButtonControl.FillColorProperty, Color.Transparent);
            buttonDecreaseQuantity.SetValue(CircularButtonControl.BorderColorProperty, Color.White);
            buttonDecreaseQuantity.TextColor = Color.White;
            buttonDecreaseQuantity.FontSize = 19;
            gridNameQuantity.Children.Add(buttonDecreaseQuantity);

            labelQuantity = new Label
            {
                AutomationId = "detailsLabelQuantity"
            };
            Grid.SetColumn(labelQuantity, 2);
            labelQuantity.SetBinding(Label.TextProperty, "QuantityDisplay");
            labelQuantity.FontSize = LabelFontSize(NamedSize.Medium);
            labelQuantity.TextColor = Color.White;
            labelQuantity.LineBreakMode = LineBreakMode.NoWrap;
            labelQuantity.HorizontalOptions = LayoutOptions.CenterAndExpand;
            labelQuantity.VerticalOptions = LayoutOptions.CenterAndExpand;
            gridNameQuantity.Children.Add(labelQuantity);

            buttonIncreaseQuantity = new CircularButtonControl
            {
                AutomationId = "detailsButtonIncreaseQuantity",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(buttonIncreaseQuantity, 3);
            buttonIncreaseQuantity.SetValue(CircularButtonControl.FillColorProperty, Color.Transparent);
            buttonIncreaseQuantity.SetValue(CircularButtonControl.BorderColorProperty, Color.White);
            buttonIncreaseQuantity.TextColor = Color.White;
            buttonIncreaseQuantity.FontSize = 19;
            gridNameQuantity.Children.Add(buttonIncreaseQuantity);
            gridCardDetails.Children.Add(gridNameQuantity);

            setSelectionButton = new RoundedFillButton
            {
                AutomationId = "detailsButtonSetSelection",
                Margin = new Thickness(10, 15, 10, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(setSelectionButton, 2);
            Grid.SetColumn(setSelectionButton, 0);
            Grid.SetColumnSpan(setSelectionButton, 3);
            setSelectionButton.ButtonFillColor = ResourceColor("TCGblack");
            setSelectionButton.BorderColor = ResourceColor("TCGmediumGrey");
            setSelectionButton.TextColor = Color.White;
            setSelectionButton.SetBinding(RoundedBorderButtonBase.TextProperty, "SetRarityDisplay");
            setSelectionButton.SetBinding(RoundedBorderButtonBase.ButtonIconSourceProperty, "SetImageUriSource");
            setSelectionButton.FontSize = 16;
            setSelectionButton.SetValue(RoundedBorderButtonBase.CornerRadiusProperty, 5);
            gridCardDetails.Children.Add(setSelectionButton);

            pickerVariant = new RoundedFillButtonPicker
            {
                AutomationId = "detailsButtonVariant",
                Margin = new Thickness(10, 0, 5, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(pickerVariant, 3);
            Grid.SetColumn(pickerVariant, 0);
            pickerVariant.ButtonFillColor = ResourceColor("TCGblack");
            pickerVariant.TextColor = Color.White;
            pickerVariant.SetBinding(RoundedBorderButtonBase.TextProperty, "Variant");
            pickerVariant.FontSize = 16;
            pickerVariant.SetValue(RoundedBorderButtonBase.CornerRadiusProperty, 5);
            pickerVariant.SetValue(RoundedFillButton.ShowWideBarProperty, true);
            gridCardDetails.Children.Add(pickerVariant);

            pickerCondition = new RoundedFillButtonPicker
            {
                AutomationId = "detailsButtonCondition",
                Margin = new Thickness(5, 0, 5, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(pickerCondition, 3);
            Grid.SetColumn(pickerCondition, 1);
            pickerCondition.ButtonFillColor = ResourceColor("TCGblack");
            pickerCondition.SetBinding(RoundedBorderButtonBase.BorderColorProperty, "ConditionColor");
            pickerCondition.TextColor = Color.White;
            pickerCondition.SetBinding(RoundedBorderButtonBase.TextProperty, "Condition");
            pickerCondition.FontSize = 16;
            pickerCondition.SetValue(RoundedBorderButtonBase.CornerRadiusProperty, 5);
            pickerCondition.SetValue(RoundedFillButton.ShowWideBarProperty, true);
            gridCardDetails.Children.Add(pickerCondition);

            pickerLanguage = new RoundedFillButtonPicker
            {
                AutomationId = "detailsButtonLanguage",
                Margin = new Thickness(5, 0, 10, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(pickerLanguage, 3);
            Grid.SetColumn(pickerLanguage, 2);
            pickerLanguage.ButtonFillColor = ResourceColor("TCGblack");
            pickerLanguage.BorderColor = ResourceColor("TCGmediumGrey");
            pickerLanguage.TextColor = Color.White;
            pickerLanguage.SetBinding(RoundedBorderButtonBase.TextProperty, "Language");
            pickerLanguage.FontSize = 16;
            pickerLanguage.SetValue(RoundedBorderButtonBase.CornerRadiusProperty, 5);
            gridCardDetails.Children.Add(pickerLanguage);
            stackContent.Children.Add(gridCardDetails);

            var gridActions = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(7, 20, 7, 0)
            };
            gridActions.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42) });
            gridActions.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42) });

            buttonSell = new RoundedFillButton
            {
                AutomationId = "detailsButtonSell",
                Margin = new Thickness(5, 0, 5, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(buttonSell, 0);
            buttonSell.BorderColor = ResourceColor("TCGdarkerGrey");
            buttonSell.ButtonFillColor = ResourceColor("TCGdarkerGrey");
            buttonSell.TextColor = new Color(0.42352941632270813, 0.5372549295425415, 0.8980392217636108, 1);
            buttonSell.SetValue(RoundedBorderButtonBase.TextProperty, "Sell Online");
            buttonSell.FontSize = 16;
            buttonSell.SetValue(RoundedBorderButtonBase.CornerRadiusProperty, 5);
            gridActions.Children.Add(buttonSell);

            buttonShop = new RoundedFillButton
            {
                AutomationId = "detailsButtonShop",
                Margin = new Thickness(5, 0, 5, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(buttonShop, 1);
            buttonShop.BorderColor = ResourceColor("TCGdarkerGrey");
            buttonShop.ButtonFillColor = ResourceColor("TCGdarkerGrey");
            buttonShop.TextColor = new Color(0.46666666865348816, 0.8392156958580017, 0.6627451181411743, 1);
            buttonShop.SetValue(RoundedBorderButtonBase.TextProperty, "Shop Listings");
            buttonShop.FontSize = 16;
            buttonShop.SetValue(RoundedBorderButtonBase.CornerRadiusProperty, 5);
            gridActions.Children.Add(buttonShop);
            stackContent.Children.Add(gridActions);

            var gridInventoryPriceStats = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(2, 20, 2, 0)
            };
            gridInventoryPriceStats.BackgroundColor = ResourceColor("TCGdarkestGrey");
            gridInventoryPriceStats.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            gridInventoryPriceStats.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            gridInventoryPriceStats.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridInventoryPriceStats.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            var labelInventoryPriceStats = new Label
            {
                AutomationId = "detailsLabelInventoryPriceStats",
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Your Inventory Price Stats",
                FontSize = LabelFontSize(NamedSize.Large),
                TextColor = Color.White
            };
            Grid.SetRow(labelInventoryPriceStats, 0);
            gridInventoryPriceStats.Children.Add(labelInventoryPriceStats);

            var underlineInventoryPriceStats = new BoxView
            {
                Margin = new Thickness(10, 0, 10, 0)
            };
            Grid.SetRow(underlineInventoryPriceStats, 1);
            underlineInventoryPriceStats.BackgroundColor = ResourceColor("TCGmediumGrey");
            underlineInventoryPriceStats.HorizontalOptions = LayoutOptions.FillAndExpand;
            underlineInventoryPriceStats.VerticalOptions = LayoutOptions.FillAndExpand;
            gridInventoryPriceStats.Children.Add(underlineInventoryPriceStats);

            var gridItemInventoryPriceDetails = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(10, 10, 10, 20)
            };
            Grid.SetRow(gridItemInventoryPriceDetails, 2);
            gridItemInventoryPriceDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridItemInventoryPriceDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridItemInventoryPriceDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridItemInventoryPriceDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            gridItemInventoryPriceDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var priceDivider = new BoxView();
            Grid.SetRow(priceDivider, 0);
            Grid.SetColumn(priceDivider, 1);
            Grid.SetRowSpan(priceDivider, 2);
            priceDivider.BackgroundColor = ResourceColor("TCGmediumGrey");
            priceDivider.HorizontalOptions = LayoutOptions.FillAndExpand;
            priceDivider.VerticalOptions = LayoutOptions.FillAndExpand;
            gridItemInventoryPriceDetails.Children.Add(priceDivider);

            labelPriceAtQuantity = new Label
            {
                AutomationId = "detailsLabelPriceAtQuantity",
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "$0.00",
                FontSize = LabelFontSize(NamedSize.Large),
                TextColor = Color.White
            };
            Grid.SetRow(labelPriceAtQuantity, 0);
            Grid.SetColumn(labelPriceAtQuantity, 0);
            gridItemInventoryPriceDetails.Children.Add(labelPriceAtQuantity);

            labelPriceEach = new Label
            {
                AutomationId = "detailsLabelPriceEach",
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "$0.00",
                FontSize = LabelFontSize(NamedSize.Large),
                TextColor = Color.White
            };
            Grid.SetRow(labelPriceEach, 0);
            Grid.SetColumn(labelPriceEach, 2);
            gridItemInventoryPriceDetails.Children.Add(labelPriceEach);

            labelQuantityInInventory = new Label
            {
                AutomationId = "detailsLabelQuantityInInventory",
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "0 in Your Inventory",
                FontSize = LabelFontSize(NamedSize.Small),
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White
            };
            Grid.SetRow(labelQuantityInInventory, 1);
            Grid.SetColumn(labelQuantityInInventory, 0);
            gridItemInventoryPriceDetails.Children.Add(labelQuantityInInventory);

            labelPricingProviderEach = new Label
            {
                AutomationId = "detailsLabelPricingProviderEach",
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Market Price Per Item",
                FontSize = LabelFontSize(NamedSize.Small),
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White
            };
            Grid.SetRow(labelPricingProviderEach, 1);
            Grid.SetColumn(labelPricingProviderEach, 2);
            gridItemInventoryPriceDetails.Children.Add(labelPricingProviderEach);
            gridInventoryPriceStats.Children.Add(gridItemInventoryPriceDetails);

            pricingProviderTabs = new Garsania.UI.Controls.TabBar
            {
                AutomationId = "detailsTabBarPricing",
                Margin = new Thickness(10, 0, 10, 15),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(pricingProviderTabs, 3);
            pricingProviderTabs.SetValue(Garsania.UI.Controls.TabBar.KeepSameSizeTabsProperty, false);
            pricingProviderTabs.BackgroundColor = ResourceColor("TCGdarkestGrey");
            pricingProviderTabs.TabBackgroundColor = ResourceColor("TCGdarkestGrey");
            pricingProviderTabs.TabChanged += OnPricingProviderTabChanged;
            gridInventoryPriceStats.Children.Add(pricingProviderTabs);
            stackContent.Children.Add(gridInventoryPriceStats);

            var gridDescription = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(2, 20, 2, 0)
            };
            gridDescription.BackgroundColor = ResourceColor("TCGdarkestGrey");
            gridDescription.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            gridDescription.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            gridDescription.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var labelItemDetailsDescription = new Label
            {
                AutomationId = "detailsLabelItemDetailsDescription",
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Item Details and Description",
                FontSize = LabelFontSize(NamedSize.Large),
                TextColor = Color.White
            };
            Grid.SetRow(labelItemDetailsDescription, 0);
            gridDescription.Children.Add(labelItemDetailsDescription);

            var underlineItemDetailsDescription = new BoxView
            {
                Margin = new Thickness(10, 0, 10, 0)
            };
            Grid.SetRow(underlineItemDetailsDescription, 1);
            underlineItemDetailsDescription.BackgroundColor = ResourceColor("TCGmediumGrey");
            underlineItemDetailsDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
            underlineItemDetailsDescription.VerticalOptions = LayoutOptions.FillAndExpand;
            gridDescription.Children.Add(underlineItemDetailsDescription);

            stackItemDetails = new StackLayout
            {
                Margin = new Thickness(10, 15, 10, 15),
                Spacing = 7,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(stackItemDetails, 2);
            gridDescription.Children.Add(stackItemDetails);
            stackContent.Children.Add(gridDescription);

            var gridItemAlsoPurchased = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(2, 20, 2, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            gridItemAlsoPurchased.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            gridItemAlsoPurchased.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var labelAlsoPurchased = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Customers Also Purchased",
                FontSize = LabelFontSize(NamedSize.Large),
                TextColor = Color.White
            };
            Grid.SetRow(labelAlsoPurchased, 0);
            gridItemAlsoPurchased.Children.Add(labelAlsoPurchased);

            scrollerAlsoPurchased = new ShopSimilarScroller
            {
                AutomationId = "detailsScrollerAlsoPurchased"
            };
            Grid.SetRow(scrollerAlsoPurchased, 1);
            gridItemAlsoPurchased.Children.Add(scrollerAlsoPurchased);
            stackContent.Children.Add(gridItemAlsoPurchased);

            scrollView.Content = stackContent;
            Content = scrollView;

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            void RegisterName(string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                    element.StyleId = name;
            }

            RegisterName("scrollView", scrollView);
            RegisterName("iOSPaddingBox", iOSPaddingBox);
            RegisterName("buttonClose", buttonClose);
            RegisterName("loadingIndicator", loadingIndicator);
            RegisterName("imageArtClip", imageArtClip);
            RegisterName("labelCardName", labelCardName);
            RegisterName("buttonDecreaseQuantity", buttonDecreaseQuantity);
            RegisterName("labelQuantity", labelQuantity);
            RegisterName("buttonIncreaseQuantity", buttonIncreaseQuantity);
            RegisterName("setSelectionButton", setSelectionButton);
            RegisterName("pickerVariant", pickerVariant);
            RegisterName("pickerCondition", pickerCondition);
            RegisterName("pickerLanguage", pickerLanguage);
            RegisterName("buttonSell", buttonSell);
            RegisterName("buttonShop", buttonShop);
            RegisterName("labelPriceAtQuantity", labelPriceAtQuantity);
            RegisterName("labelPriceEach", labelPriceEach);
            RegisterName("labelQuantityInInventory", labelQuantityInInventory);
            RegisterName("labelPricingProviderEach", labelPricingProviderEach);
            RegisterName("pricingProviderTabs", pricingProviderTabs);
            RegisterName("stackItemDetails", stackItemDetails);
            RegisterName("scrollerAlsoPurchased", scrollerAlsoPurchased);
        }
    }
}
