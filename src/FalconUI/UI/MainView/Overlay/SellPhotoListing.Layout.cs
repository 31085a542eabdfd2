/*
 * Builds the sell-listing screen in code: a 50-unit header row with a close button above a
 * vertical scroll holding card, photos, title, price, card-data pickers, description and publish
 * sections. Text, colors and icons mostly come from bindings to BindingContext property names, so
 * they stay empty until a context supplies them.
 */
using Xamarin.Forms;
using Garsania.UI;
using FalconEye;
using Plugin.Settings;
using Garsania.UI.Controls;
using System.ComponentModel;
using System.Windows.Input;
using FFImageLoading.Forms;
using FalconUI.UI.MainView.Overlay;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;

namespace FalconUI.UI.MainView.Overlay
{
	public partial class SellPhotoListing : ContentView
	{
        RoundedOutlineButton buttonClose;
        RoundedFillButton buttonPublish, setSelectionButton;
        ScrollView scrollView;
        Grid gridCardData, layoutPhotos, layoutTitle, layoutDescription, layoutPrice;
        FallbackImage imageCardArt;
        Label labelCardName, labelTitle, labelDescription;
        FontAwesomeLabel labelTitleChevron, labelDescriptionChevron;
        RoundedFillButtonPicker pickerVariant, pickerCondition, pickerLanguage;
        StackLayout stackPhotos;
        RowDefinition rowPrice;
        Entry entryPrice;

        private string cardName = "";

		public SellPhotoListing ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// The cast throws if the resource stored under this key is not a Color.
        /// </summary>
        private static Color ResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            BackgroundColor = ResourceColor("TCGblack");

            var mainGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header
            var labelHeader = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = "New Photo Listing"
            };
            labelHeader.FontSize = Device.GetNamedSize(NamedSize.Large, labelHeader);
            labelHeader.TextColor = Color.White;
            Grid.SetRow(labelHeader, 0);
            mainGrid.Children.Add(labelHeader);

            buttonClose = new RoundedOutlineButton
            {
                AutomationId = "sellButtonClose",
                StyleId = "buttonClose",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(buttonClose, 0);
            buttonClose.LabelHorizontalOptions = LayoutOptions.Start;
            buttonClose.Margin = new Thickness(10, 0, 0, 0);
            buttonClose.WidthRequest = 100;
            buttonClose.SetValue(RoundedBorderButtonBase.TextProperty, "x");
            buttonClose.UseSolidFont = false;
            buttonClose.TextColor = Color.White;
            buttonClose.FontSize = 18;
            buttonClose.SetValue(RoundedBorderButtonBase.ButtonFillColorProperty, Color.Transparent);
            buttonClose.SetValue(RoundedBorderButtonBase.BorderColorProperty, Color.Transparent);
            mainGrid.Children.Add(buttonClose);

            scrollView = new ScrollView
            {
                StyleId = "scrollView",
                Orientation = ScrollOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(scrollView, 1);

            var stackMain = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            // Card
            var gridCard = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(2, 10, 2, 0)
            };
            gridCard.RowDefinitions.Add(new RowDefinition { Height = 100 });
            gridCard.ColumnDefinitions.Add(new ColumnDefinition { Width = 75 });
            gridCard.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            imageCardArt = new FallbackImage
            {
                AutomationId = "sellImageCardArt",
                StyleId = "imageCardArt",
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Aspect = Aspect.AspectFit
            };
            Grid.SetColumn(imageCardArt, 0);
            gridCard.Children.Add(imageCardArt);

            labelCardName = new Label
            {
                AutomationId = "sellLabelCardName",
                StyleId = "labelCardName",
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetColumn(labelCardName, 1);
            labelCardName.FontSize = Device.GetNamedSize(NamedSize.Large, labelCardName);
            labelCardName.TextColor = Color.White;
            gridCard.Children.Add(labelCardName);
            stackMain.Children.Add(gridCard);

            // Photos
            layoutPhotos = new Grid
            {
                StyleId = "layoutPhotos",
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(2, 20, 2, 0)
            };
            layoutPhotos.RowDefinitions.Add(new RowDefinition { Height = 40 });
            layoutPhotos.RowDefinitions.Add(new RowDefinition { Height = 110 });
            layoutPhotos.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layoutPhotos.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });

            var scrollPhotos = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(scrollPhotos, 0);
            Grid.SetRowSpan(scrollPhotos, 2);
            Grid.SetColumn(scrollPhotos, 0);
            Grid.SetColumnSpan(scrollPhotos, 2);

            stackPhotos = new StackLayout
            {
                StyleId = "stackPhotos",
                Orientation = StackOrientation.Horizontal,
                Spacing = 6
            };
            scrollPhotos.Content = stackPhotos;
            layoutPhotos.Children.Add(scrollPhotos);

            var labelPhotosValidation = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#F0DA86")
            };
            Grid.SetRow(labelPhotosValidation, 0);
            Grid.SetColumn(labelPhotosValidation, 0);
            labelPhotosValidation.FontSize = Device.GetNamedSize(NamedSize.Small, labelPhotosValidation);
            labelPhotosValidation.LineBreakMode = LineBreakMode.WordWrap;
            labelPhotosValidation.SetBinding(Label.TextProperty, "PhotosValidation");
            layoutPhotos.Children.Add(labelPhotosValidation);

            var iconPhotosValidation = new FontAwesomeLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(iconPhotosValidation, 0);
            Grid.SetColumn(iconPhotosValidation, 1);
            iconPhotosValidation.SetBinding(Label.TextColorProperty, "PhotosValidationIconColor");
            iconPhotosValidation.SetBinding(Label.TextProperty, "PhotosValidationIcon");
            layoutPhotos.Children.Add(iconPhotosValidation);
            stackMain.Children.Add(layoutPhotos);

            // Title
            layoutTitle = new Grid
            {
                StyleId = "layoutTitle",
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(2, 20, 2, 0),
                BackgroundColor = ResourceColor("TCGdarkestGrey")
            };
            layoutTitle.RowDefinitions.Add(new RowDefinition { Height = 40 });
            layoutTitle.RowDefinitions.Add(new RowDefinition { Height = 30 });
            layoutTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layoutTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            layoutTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });

            var labelTitleHeader = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Title"
            };
            Grid.SetRow(labelTitleHeader, 0);
            Grid.SetColumn(labelTitleHeader, 0);
            labelTitleHeader.FontSize = Device.GetNamedSize(NamedSize.Large, labelTitleHeader);
            labelTitleHeader.TextColor = Color.White;
            layoutTitle.Children.Add(labelTitleHeader);

            labelTitle = new Label
            {
                StyleId = "labelTitle",
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(labelTitle, 1);
            Grid.SetColumn(labelTitle, 0);
            labelTitle.SetBinding(Label.TextProperty, "Title");
            labelTitle.FontSize = Device.GetNamedSize(NamedSize.Medium, labelTitle);
            labelTitle.TextColor = Color.White;
            layoutTitle.Children.Add(labelTitle);

            labelTitleChevron = new FontAwesomeLabel
            {
                StyleId = "labelTitleChevron",
                Margin = new Thickness(0, 0, 10, 10),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Text = ">",
                FontSize = 24,
                TextColor = Color.White
            };
            Grid.SetRow(labelTitleChevron, 0);
            Grid.SetRowSpan(labelTitleChevron, 2);
            Grid.SetColumn(labelTitleChevron, 1);
            Grid.SetColumnSpan(labelTitleChevron, 2);
            layoutTitle.Children.Add(labelTitleChevron);

            var labelTitleValidation = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#F0DA86")
            };
            Grid.SetRow(labelTitleValidation, 0);
            Grid.SetColumn(labelTitleValidation, 0);
            Grid.SetColumnSpan(labelTitleValidation, 2);
            labelTitleValidation.FontSize = Device.GetNamedSize(NamedSize.Small, labelTitleValidation);
            labelTitleValidation.LineBreakMode = LineBreakMode.WordWrap;
            labelTitleValidation.SetBinding(Label.TextProperty, "TitleValidation");
            layoutTitle.Children.Add(labelTitleValidation);

            var iconTitleValidation = new FontAwesomeLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(iconTitleValidation, 0);
            Grid.SetColumn(iconTitleValidation, 2);
            iconTitleValidation.SetBinding(Label.TextColorProperty, "TitleValidationIconColor");
            iconTitleValidation.SetBinding(Label.TextProperty, "TitleValidationIcon");
            layoutTitle.Children.Add(iconTitleValidation);
            stackMain.Children.Add(layoutTitle);

            // Price
            layoutPrice = new Grid
            {
                StyleId = "layoutPrice",
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(2, 20, 2, 0),
                BackgroundColor = ResourceColor("TCGdarkestGrey")
            };
            rowPrice = new RowDefinition { Height = 55 };
            layoutPrice.RowDefinitions.Add(new RowDefinition { Height = 40 });
            layoutPrice.RowDefinitions.Add(rowPrice);
            layoutPrice.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            layoutPrice.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layoutPrice.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layoutPrice.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });

            var labelPriceHeader = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Price"
            };
            Grid.SetRow(labelPriceHeader, 0);
            Grid.SetColumn(labelPriceHeader, 0);
            Grid.SetColumnSpan(labelPriceHeader, 2);
            labelPriceHeader.FontSize = Device.GetNamedSize(NamedSize.Large, labelPriceHeader);
            labelPriceHeader.TextColor = Color.White;
            layoutPrice.Children.Add(labelPriceHeader);

            var labelPriceValidation = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#F0DA86")
            };
            Grid.SetRow(labelPriceValidation, 0);
            Grid.SetColumn(labelPriceValidation, 2);
            labelPriceValidation.FontSize = Device.GetNamedSize(NamedSize.Small, labelPriceValidation);
            labelPriceValidation.LineBreakMode = LineBreakMode.WordWrap;
            labelPriceValidation.SetBinding(Label.TextProperty, "PriceValidation");
            layoutPrice.Children.Add(labelPriceValidation);

            var iconPriceValidation = new FontAwesomeLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(iconPriceValidation, 0);
            Grid.SetColumn(iconPriceValidation, 3);
            iconPriceValidation.SetBinding(Label.TextColorProperty, "PriceValidationIconColor");
            iconPriceValidation.SetBinding(Label.TextProperty, "PriceValidationIcon");
            layoutPrice.Children.Add(iconPriceValidation);

            var labelCurrency = new Label
            {
                Margin = new Thickness(0, 2, 0, 10),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "$"
            };
            Grid.SetRow(labelCurrency, 1);
            Grid.SetColumn(labelCurrency, 0);
            labelCurrency.FontSize = Device.GetNamedSize(NamedSize.Large, labelCurrency);
            labelCurrency.TextColor = Color.White;
            layoutPrice.Children.Add(labelCurrency);

            entryPrice = new Entry
            {
                StyleId = "entryPrice",
                Margin = new Thickness(0, 2, 10, 10),
                BackgroundColor = Color.Black,
                TextColor = Color.White,
                PlaceholderColor = Color.Silver,
                Keyboard = Keyboard.Numeric
            };
            Grid.SetRow(entryPrice, 1);
            Grid.SetColumn(entryPrice, 1);
            Grid.SetColumnSpan(entryPrice, 3);
            entryPrice.Unfocused += OnPriceEntryUnfocused;
            entryPrice.TextChanged += OnPriceEntryTextChanged;
            layoutPrice.Children.Add(entryPrice);
            stackMain.Children.Add(layoutPrice);

            // Card data
            gridCardData = new Grid
            {
                StyleId = "gridCardData",
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(2, 20, 2, 0),
                BackgroundColor = ResourceColor("TCGdarkestGrey")
            };
            gridCardData.RowDefinitions.Add(new RowDefinition { Height = 67 });
            gridCardData.RowDefinitions.Add(new RowDefinition { Height = 52 });
            gridCardData.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridCardData.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridCardData.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            setSelectionButton = new RoundedFillButton
            {
                AutomationId = "detailsButtonSetSelection",
                StyleId = "setSelectionButton",
                Margin = new Thickness(10, 15, 10, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(setSelectionButton, 0);
            Grid.SetColumn(setSelectionButton, 0);
            Grid.SetColumnSpan(setSelectionButton, 3);
            setSelectionButton.ButtonFillColor = ResourceColor("TCGblack");
            setSelectionButton.BorderColor = ResourceColor("TCGmediumGrey");
            setSelectionButton.TextColor = Color.White;
            setSelectionButton.SetBinding(RoundedBorderButtonBase.TextProperty, "SetRarityDisplay");
            setSelectionButton.SetBinding(RoundedBorderButtonBase.ButtonIconSourceProperty, "SetImageUriSource");
            setSelectionButton.FontSize = 16;
            setSelectionButton.SetValue(RoundedBorderButtonBase.CornerRadiusProperty, 5);
            gridCardData.Children.Add(setSelectionButton);

            pickerVariant = new RoundedFillButtonPicker
            {
                AutomationId = "detailsButtonVariant",
                StyleId = "pickerVariant",
                Margin = new Thickness(10, 0, 5, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(pickerVariant, 1);
            Grid.SetColumn(pickerVariant, 0);
            pickerVariant.ButtonFillColor = ResourceColor("TCGblack");
            pickerVariant.TextColor = Color.White;
            pickerVariant.SetBinding(RoundedBorderButtonBase.TextProperty, "Variant");
            pickerVariant.FontSize = 16;
            pickerVariant.SetValue(RoundedBorderButtonBase.CornerRadiusProperty, 5);
            pickerVariant.SetValue(RoundedFillButton.ShowWideBarProperty, true);
            gridCardData.Children.Add(pickerVariant);

            pickerCondition = new RoundedFillButtonPicker
            {
                AutomationId = "detailsButtonCondition",
                StyleId = "pickerCondition",
                Margin = new Thickness(5, 0, 5, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(pickerCondition, 1);
            Grid.SetColumn(pickerCondition, 1);
            pickerCondition.ButtonFillColor = ResourceColor("TCGblack");
            pickerCondition.SetBinding(RoundedBorderButtonBase.BorderColorProperty, "ConditionColor");
            pickerCondition.TextColor = Color.White;
            pickerCondition.SetBinding(RoundedBorderButtonBase.TextProperty, "Condition");
            pickerCondition.FontSize = 16;
            pickerCondition.SetValue(RoundedBorderButtonBase.CornerRadiusProperty, 5);
            pickerCondition.SetValue(RoundedFillButton.ShowWideBarProperty, true);
            gridCardData.Children.Add(pickerCondition);

            pickerLanguage = new RoundedFillButtonPicker
            {
                AutomationId = "detailsButtonLanguage",
                StyleId = "pickerLanguage",
                Margin = new Thickness(5, 0, 10, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(pickerLanguage, 1);
            Grid.SetColumn(pickerLanguage, 2);
            pickerLanguage.ButtonFillColor = ResourceColor("TCGblack");
            pickerLanguage.BorderColor = ResourceColor("TCGmediumGrey");
            pickerLanguage.TextColor = Color.White;
            pickerLanguage.SetBinding(RoundedBorderButtonBase.TextProperty, "Language");
            pickerLanguage.FontSize = 16;
            pickerLanguage.SetValue(RoundedBorderButtonBase.CornerRadiusProperty, 5);
            gridCardData.Children.Add(pickerLanguage);
            stackMain.Children.Add(gridCardData);

            // Description
            layoutDescription = new Grid
            {
                StyleId = "layoutDescription",
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(2, 20, 2, 0),
                BackgroundColor = ResourceColor("TCGdarkestGrey")
            };
            layoutDescription.RowDefinitions.Add(new RowDefinition { Height = 40 });
            layoutDescription.RowDefinitions.Add(new RowDefinition { Height = 30 });
            layoutDescription.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layoutDescription.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });

            var labelDescriptionHeader = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Description"
            };
            Grid.SetRow(labelDescriptionHeader, 0);
            Grid.SetColumn(labelDescriptionHeader, 0);
            labelDescriptionHeader.FontSize = Device.GetNamedSize(NamedSize.Large, labelDescriptionHeader);
            labelDescriptionHeader.TextColor = Color.White;
            layoutDescription.Children.Add(labelDescriptionHeader);

            labelDescription = new Label
            {
                StyleId = "labelDescription",
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(labelDescription, 1);
            Grid.SetColumn(labelDescription, 0);
            labelDescription.SetBinding(Label.TextProperty, "Description");
            labelDescription.FontSize = Device.GetNamedSize(NamedSize.Medium, labelDescription);
            labelDescription.TextColor = Color.White;
            layoutDescription.Children.Add(labelDescription);

            labelDescriptionChevron = new FontAwesomeLabel
            {
                StyleId = "labelDescriptionChevron",
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = ">",
                FontSize = 24,
                TextColor = Color.White
            };
            Grid.SetRow(labelDescriptionChevron, 0);
            Grid.SetRowSpan(labelDescriptionChevron, 2);
            Grid.SetColumn(labelDescriptionChevron, 1);
            layoutDescription.Children.Add(labelDescriptionChevron);
            stackMain.Children.Add(layoutDescription);

            // Publish
            buttonPublish = new RoundedFillButton
            {
                AutomationId = "sellButtonPublish",
                StyleId = "buttonPublish",
                HeightRequest = 50,
                Margin = new Thickness(5, 20, 5, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            buttonPublish.SetValue(RoundedBorderButtonBase.BorderColorProperty, Color.FromHex("#008ED3"));
            buttonPublish.SetValue(RoundedBorderButtonBase.ButtonFillColorProperty, Color.FromHex("#008ED3"));
            buttonPublish.TextColor = Color.White;
            buttonPublish.SetValue(RoundedBorderButtonBase.TextProperty, "Publish Your Listing");
            buttonPublish.FontSize = 16;
            buttonPublish.SetValue(RoundedBorderButtonBase.CornerRadiusProperty, 5);
            stackMain.Children.Add(buttonPublish);

            scrollView.Content = stackMain;
            mainGrid.Children.Add(scrollView);
            Content = mainGrid;
        }
	}
}
