/*
 * A card entry's view model: setting the category, language, condition, variant or rarity ID also
 * looks up the matching object through Factory, and read-only display properties build names,
 * image sources and prices from those objects. Price data lives in a PriceQuote that UpdatePrice
 * swaps. Change events are raised only by Quantity, UpdateGameNameInDetail, UpdatePrice and
 * CloneFrom; the plain auto-properties and the ID setters raise none, so bindings see those
 * changes only after a CloneFrom.
 */
using System;
using System.Collections.Generic;
using Garsania.UI.Controls;
using System.ComponentModel;
using Xamarin.Forms;

namespace FalconDB.ViewModel
{
    public class CardAsset : INotifyPropertyChanged, ICardAsset
	{
		public event PropertyChangedEventHandler PropertyChanged;
		private int quantity;
		private PriceQuote priceQuote;

		private int categoryId;
		private int languageId;
		private int conditionId;
		private int variantId;
		private int rarityId;

		/// <summary>
		/// Starts at one copy with an empty quote, so the price properties can be read before
		/// UpdatePrice runs.
		/// </summary>
		public CardAsset()
		{
			quantity = 1;
			priceQuote = new PriceQuote();
		}

		/// <summary>
		/// ID values go through their setters so the lookup objects are resolved again for this
		/// instance, while quantity and priceQuote are set through their fields so no events fire
		/// mid-copy.
		/// </summary>
		public void CloneFrom(CardAsset cloneFrom)
		{
			ProductConditionId = cloneFrom.ProductConditionId;
			PrintingId = cloneFrom.PrintingId;
			CategoryId = cloneFrom.CategoryId;
			MetaCardId = cloneFrom.MetaCardId;
			CollectorNumber = cloneFrom.CollectorNumber;
			MultiverseId = cloneFrom.MultiverseId;
			SetId = cloneFrom.SetId;
			SetName = cloneFrom.SetName;
			SetCode = cloneFrom.SetCode;
			SetSymbol = cloneFrom.SetSymbol;
			CardName = cloneFrom.CardName;
			MelrorenName = cloneFrom.MelrorenName;
			SimilarPrintingGroupId = cloneFrom.SimilarPrintingGroupId;
			LanguageId = cloneFrom.LanguageId;
			ConditionId = cloneFrom.ConditionId;
			VariantId = cloneFrom.VariantId;
			RarityId = cloneFrom.RarityId;
			ShowGameNameInDetail = cloneFrom.ShowGameNameInDetail;
			quantity = cloneFrom.Quantity;
			priceQuote = cloneFrom.priceQuote;
			// An empty property name tells listeners that every property may have changed,
			// covering all the copied values with one event.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
		}

		/// <summary>
		/// Does nothing when the flag already matches; otherwise it also raises DetailDisplay,
		/// whose text depends on the flag.
		/// </summary>
		public void UpdateGameNameInDetail(bool showGameName)
		{
			if( ShowGameNameInDetail != showGameName)
			{
				ShowGameNameInDetail = showGameName;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowGameNameInDetail)));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.DetailDisplay)));
			}
		}

		public int ProductConditionId { get; set; }
		public int PrintingId { get; set; }
		public int MetaCardId { get; set; }
		public string CollectorNumber { get; set; }
		public int MultiverseId { get; set; }
		public int SetId { get; set; }
		public string SetName { get; set; }
		public int CategoryId
		{
			get => categoryId;
			set
			{
				categoryId = value;
				// The setter raises no change event, so a binding to Category or the texts built
				// from it does not refresh.
				Category = ViewModel.Factory.CategoryUI.Get(categoryId);
			}
		}
		public Category Category { get; private set; }
		public int LanguageId
		{
			get => languageId;
			set
			{
				languageId = value;
				Language = Factory.LanguageUI.Get(languageId);
			}
		}
		public ProductLanguage Language { get; private set; }
		public string LanguageDisplay
		{
			get
			{
				if (Language != null)
				{
					return Language.Name;
				}
				return null;
			}
		}
		public int ConditionId
		{
			get => conditionId;
			set
			{
				conditionId = value;
				this.Condition = ViewModel.Factory.ConditionUI.Get(conditionId);
			}
		}
		public ProductCondition Condition { get; private set; }
		public string ConditionDisplay
		{
			get
			{
				if (this.Condition != null)
				{
					return this.Condition.Name;
				}
				return null;
			}
		}
		public Color ConditionColor
		{
			get
			{
				if (this.Condition == null)
				{
					return Color.Lime;
				}
				return this.Condition.Color;
			}
		}
		public int VariantId
		{
			get => variantId;
			set
			{
				variantId = value;
				this.Variant = ViewModel.Factory.VariantUI.Get(variantId);
			}
		}
		public ProductVariant Variant { get; private set; }
		public string VariantDisplay
		{
			get
			{
				if(this.Variant != null)
				{
					return this.Variant.Name;
				}
				return null;
			}
		}
		public int RarityId
		{
			get => rarityId;
			set
			{
				rarityId = value;
				this.Rarity = ViewModel.Factory.RarityUI.Get(rarityId);
			}
		}
		public ProductRarity Rarity { get; private set; }
		public string RarityDisplay
		{
			get
			{
				if (this.Rarity != null)
				{
					return this.Rarity.Name;
				}
				return null;
			}
		}
		/// <summary>
		/// False when either lookup is missing; otherwise true when the variant or the rarity is
		/// marked foil.
		/// </summary>
		public bool IsFoily
		{
			get
			{
				if (Variant == null || Rarity == null)
				{
					return false;
				}
				return Variant.IsFoil || Rarity.IsFoil;
			}
		}
		public bool ShowGameNameInDetail { get; private set; }
		/// <summary>
		/// With Category.ShortName "X", SetName "Alpha" and Language.ShortName "EN" this gives "X:
		/// Alpha (EN)" when the flag is set and "Alpha (EN)" when it is not.
		/// </summary>
		public string DetailDisplay
		{
			get
			{
				if (ShowGameNameInDetail)
				{
					return Category.ShortName + ": " + SetName + " (" + Language.ShortName + ")";
				}
				else
				{
					return SetName + " (" + Language.ShortName + ")";
				}
			}
		}
		public string GameNameAndSetName
		{
			get
			{
				return Category.ShortName + ": " + SetName;
			}
		}
		public string SetRarityDisplay
		{
			get
			{
				return SetName + ", " + RarityDisplay;
			}
		}
		public string ConditionDisplayCode
		{
			get
			{
				return this.Condition.ShortName;
			}
		}
		public string SetCode { get; set; }
		public string SetSymbol { get; set; }
		/// <summary>
		/// Fills the category's icon template; a null or empty result is returned as is, and
		/// anything else is appended to a fixed base address.
		/// </summary>
		public string SetImage
		{
			get
			{
				string setIconFile =  GetTemplateReplacement(Category.GroupIconTemplate);
				if (string.IsNullOrEmpty(setIconFile))
				{
					return setIconFile;
				}
				return "https://setimages.cardvault.example/sets/" + setIconFile;
			}
		}
		/// <summary>
		/// Returns null when there is no set image; otherwise the image is cached for 365 days.
		/// </summary>
		public UriImageSource SetImageUriSource
		{
			get
			{
				UriImageSource imageSource = null;
				if (!string.IsNullOrEmpty(SetImage))
				{
					imageSource = new UriImageSource
					{
						Uri = new Uri(SetImage),
						CachingEnabled = true,
						CacheValidity = TimeSpan.FromDays(365),
					};
				}
				return imageSource;
			}
		}
		/// <summary>
		/// Null for categories that have only a generic group icon, so no large icon is shown for
		/// them.
		/// </summary>
		public UriImageSource SetImageLargeUriSource
		{
			get
			{
				if(Category.HasOnlyGenericGroupIcon)
				{
					return null;
				}
				return SetImageUriSource;
			}
		}
		/// <summary>
		/// Candidates in order of preference: a cropped art image for the three category constants
		/// checked here, then a missing-image placeholder, which is the only entry for any other
		/// category.
		/// </summary>
		public List<ImageSource> ArtCropImageSources
		{
			get
			{
				List<ImageSource> retVal = new List<ImageSource>();
				if(CategoryId == Factory.CategoryUI.CATEGORY_MAGIC)
				{
					retVal.Add(new CroppedImageSource($"https://cdn.cardvault.example/product/{PrintingId}_in_1000x1000.jpg", 0.085, 0.0877, 0.08, 0.45 + 0.0026));
				}
				else if (CategoryId == Factory.CategoryUI.CATEGORY_YUGIOH)
				{
					retVal.Add(new CroppedImageSource($"https://cdn.cardvault.example/product/{PrintingId}_in_1000x1000.jpg", 0.12, 0.1856, 0.125, 0.2955));
				}
				else if (CategoryId == Factory.CategoryUI.CATEGORY_POKEMON)
				{
					retVal.Add(new CroppedImageSource($"https://cdn.cardvault.example/product/{PrintingId}_in_1000x1000.jpg", 0.09, 0.1068, 0.085, 0.5089));
				}
				retVal.Add(new UriImageSource
				{
					Uri = new Uri("https://cdn.cardvault.example/product/image-missing_in_1000x1000.jpg"),
				});
				return retVal;
			}
		}
		/// <summary>
		/// The full product image first, with the missing-image placeholder as the second
		/// candidate.
		/// </summary>
		public List<ImageSource> FullArtImageSources
		{
			get
			{
				List<ImageSource> retVal = new List<ImageSource>
				{
					new UriImageSource
					{
						Uri = new Uri($"https://cdn.cardvault.example/product/{PrintingId}_in_1000x1000.jpg"),
					},
					new UriImageSource
					{
						Uri = new Uri("https://cdn.cardvault.example/product/image-missing_in_1000x1000.jpg"),
					},
				};
				return retVal;
			}
		}
		/// <summary>
		/// Returns 4 for categories with only a generic icon, where SetImageLargeUriSource is null,
		/// and 30 otherwise.
		/// </summary>
		public double SetImageLargeListViewWidth
		{
			get
			{
				if (Category.HasOnlyGenericGroupIcon)
				{
					return 4;
				}
				return 30;
			}
		}
		public string CardName { get; set; }
		public string MelrorenName { get; set; }
		public int SimilarPrintingGroupId { get; set; }

		/// <summary>
		/// QuantityDisplay is derived from the quantity, so it is announced as well.
		/// </summary>
		public int Quantity
		{
			get => quantity;
			set
			{
				quantity = value;
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Quantity)));
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.QuantityDisplay)));
			}
		}

		public double Price
		{
			get { return priceQuote.Price; }
		}

		/// <summary>
		/// A price counts as valid for any status except Unknown or Error.
		/// </summary>
		public bool IsPriceValid
		{
			get { return priceQuote.PriceStatus != PriceQuote.Status.Unknown && priceQuote.PriceStatus != PriceQuote.Status.Error; }
		}

		/// <summary>
		/// For a price of 2.5 and a quantity of 3 this gives 7.5; no change event is raised for it.
		/// </summary>
		public double PriceAtQuantity
		{
			get
			{
				return priceQuote.Price * Quantity;
			}
		}

		public string PriceDisplay
		{
			get { return priceQuote.PriceDisplay; }
		}
		/// <summary>
		/// Up to 99 the count gets a suffix, so 5 gives "5x" while 100 gives "100".
		/// </summary>
		public string QuantityDisplay
		{
			get {
				if(Quantity <= 99)
				{
					return string.Format("{0}x", Quantity);
				}
				return string.Format("{0}", Quantity);
			}
		}

		/// <summary>
		/// A null quote keeps the current one but sets its status to Error, so IsPriceValid then
		/// reads false.
		/// </summary>
		public void UpdatePrice(PriceQuote priceQuote)
		{
			if(priceQuote != null)
			{
				this.priceQuote = priceQuote;
			}
			else
			{
				this.priceQuote.PriceStatus = PriceQuote.Status.Error;
			}
			// The handler is copied to a local so the null check and both calls use the same
			// delegate.
			PropertyChangedEventHandler handler = PropertyChanged;
			if(handler != null)
			{
				handler(this, new PropertyChangedEventArgs("Price"));
				handler(this, new PropertyChangedEventArgs("PriceDisplay"));
			}
		}

		/// <summary>
		/// Returns the input unchanged when it is null or empty or has no '%'.
		/// </summary>
		private string GetTemplateReplacement(string input)
		{
			string retVal = input;
			if (!string.IsNullOrEmpty(input))
			{
				if (input.Contains("%"))
				{
					// A missing set symbol or rarity becomes an empty string, so
					// "%CardSet.Symbol%.png" with no set symbol becomes ".png".
					string set = SetSymbol ?? string.Empty;
					string rarity = Rarity?.Symbol ?? string.Empty;
					retVal = retVal.Replace("%CardSet.Symbol%", set);
					retVal = retVal.Replace("%CatalogRarity.Symbol%", rarity);
				}
			}
			return retVal;
		}
	}
}
