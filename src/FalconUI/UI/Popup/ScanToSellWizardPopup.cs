/*
 * Runs a sell-listing wizard in a popup: a scan view picks a card, then set, language, printing
 * and condition screens follow, and finishing the condition step stores the card in SelectedCard
 * and closes. ShowScreen builds each screen fresh with next, back and close callbacks that call
 * ShowScreen again. During AnimateInScreen the grid holds both the outgoing and the incoming
 * screen, then only the new one. Language and printing steps are skipped in the direction of
 * travel when the card has no more than one option.
 */
using System;
using System.Threading.Tasks;
using FalconDB.ViewModel;
using FalconUI.UI.MainView.Overlay;
using FalconUI.Utils;
using Garsania.UI.Controls;
using Garsania.UI.Popup;
using Xamarin.Forms;

namespace FalconUI.UI.Popup
{
  public class ScanToSellWizardPopup : CloseablePopup
  {
    /// <summary>
    /// Wizard steps in forward order; the order is carried by ShowScreen and the callbacks, not by
    /// the enum values.
    /// </summary>
    private enum Screen
    {
      ScanToSell,
      VerifyCardSet,
      VerifyLanguage,
      VerifyPrinting,
      VerifyCondition
    }

    private MainPage mainPage;
    private Grid grid;
    /// <summary>
    /// The screen now in the grid, which AnimateInScreen slides out and replaces.
    /// </summary>
    private ContentView currentView;

    /// <summary>
    /// Set only by the condition step's Next; closing through any X button leaves it null.
    /// </summary>
    public CardAsset SelectedCard { get; private set; }

    public ScanToSellWizardPopup(MainPage parent)
    {
      this.mainPage = parent;
      this.SelectedCard = null;

      this.grid = new Grid();
      this.grid.HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
      this.grid.VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
      this.grid.RowSpacing = 0;
      this.grid.ColumnSpacing = 0;
      this.grid.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["TCGdarkerGrey"];

      // The scan view goes in without animation and becomes currentView, which the first
      // transition needs to slide away.
      this.currentView = CreateScanToSellView();
      this.grid.Children.Add(this.currentView);

      this.Content = this.grid;
    }

    private ScanToSellView CreateScanToSellView()
    {
      // fromScanner picks the zoom animation for the card-set step; a card chosen without the
      // scanner slides in instead.
      return new ScanToSellView(
          cardReady: async (item, fromScanner) =>
          {
            // Wizard forward to VerifyCardSet
            await this.ShowScreen(Screen.VerifyCardSet, item, wizardForward: true, useZoomAnimation: fromScanner);
          },
          clickClose: async () =>
          {
            // X Button dismisses popup and sets no listing card selected.
            await this.Close();
          });
    }

    protected override async Task OnAppearingAnimationEndAsync()
    {
      // The coach appears once: the setting is cleared only after its Show completes.
      if (Settings.ShowFirstScanToSellOnboarding)
      {
        await new SellCoach(SellCoach.Help.FirstScanToSell, 0).Show();
        Settings.ShowFirstScanToSellOnboarding = false;
      }

      await base.OnAppearingAnimationEndAsync();
    }

    /// <summary>
    /// Each call builds a new view, so going back rebuilds a screen from card rather than reusing
    /// the one that was left.
    /// </summary>
    private async Task ShowScreen(Screen screen, CardAsset card = null, bool wizardForward = true, bool useZoomAnimation = false)
    {
      switch (screen)
      {
        case Screen.ScanToSell:
          var scan2SellView = this.CreateScanToSellView();
          await this.AnimateInScreen(scan2SellView, wizardForward);
          break;
        case Screen.VerifyCardSet:
          // With a null card no screen is created and the wizard stays on its current screen.
          if (card != null)
          {
            var verifyCardSetView = new VerifyCardSetWizard(
                mainPage,
                card,
                clickNext: async () =>
                {
                  // Wizard forward to VerifyLanguage
                  await this.ShowScreen(Screen.VerifyLanguage, card, wizardForward: true);
                },
                clickBack: async () =>
                {
                  // Wizard back to ScanToSell
                  await this.ShowScreen(Screen.ScanToSell, card, wizardForward: false);
                },
                clickClose: async () =>
                {
                  // X Button dismisses popup and sets no listing card selected.
                  await this.Close();
                });
            // Each view's OnAppearingAsync finishes before it is animated in, so its data is ready
            // when it appears.
            await verifyCardSetView.OnAppearingAsync();
            await this.AnimateInScreen(verifyCardSetView, wizardForward, useZoomAnimation);
          }
          break;
        case Screen.VerifyLanguage:
          // Example: going forward with one language skips to printing, and with one printing too
          // it goes straight to condition; Back from condition then skips printing and language
          // and lands on the card-set screen.
          var numLanguages = await VerifyLanguageWizard.NumLanguagesForCard(card);

          // If there are multiple languages, show VerifyLanguage screen, otherwise skip to VerifyPrinting
          if (numLanguages > 1)
          {
            var verifyLanguageView = new VerifyLanguageWizard(
                mainPage,
                card,
                clickNext: async () =>
                {
                  // Wizard forward to VerifyPrinting
                  await this.ShowScreen(Screen.VerifyPrinting, card, wizardForward: true);
                },
                clickBack: async () =>
                {
                  // Wizard back to VerifyCardSet
                  await this.ShowScreen(Screen.VerifyCardSet, card, wizardForward: false);
                },
                clickClose: async () =>
                {
                  // X Button dismisses popup and sets no listing card selected.
                  await this.Close();
                });
            await verifyLanguageView.OnAppearingAsync();
            await this.AnimateInScreen(verifyLanguageView, wizardForward);
          } else if (wizardForward)
          {
            // Skip forward
            await this.ShowScreen(Screen.VerifyPrinting, card, wizardForward: true);
          } else
          {
            // Skip back
            await this.ShowScreen(Screen.VerifyCardSet, card, wizardForward: false);
          }
          break;
        case Screen.VerifyPrinting:
          var numPrintings = await VerifyPrintingWizard.NumPrintingsForCard(card);

          // If there are multiple printings, show VerifyPrinting screen, otherwise skip to VerifyCondition
          if (numPrintings > 1)
          {
            var verifyPrintingView = new VerifyPrintingWizard(
                mainPage,
                card,
                clickNext: async () =>
                {
                  // Wizard forward to VerifyCondition
                  await this.ShowScreen(Screen.VerifyCondition, card, wizardForward: true);
                },
                clickBack: async () =>
                {
                  // Wizard back to VerifyLanguage
                  await this.ShowScreen(Screen.VerifyLanguage, card, wizardForward: false);
                },
                clickClose: async () =>
                {
                  // X Button dismisses popup and sets no listing card selected.
                  await this.Close();
                });
            await verifyPrintingView.OnAppearingAsync();
            await this.AnimateInScreen(verifyPrintingView, wizardForward);
          } else if (wizardForward)
          {
            // Skip forward
            await this.ShowScreen(Screen.VerifyCondition, card, wizardForward: true);
          } else
          {
            // Skip back
            await this.ShowScreen(Screen.VerifyLanguage, card, wizardForward: false);
          }
          break;
        case Screen.VerifyCondition:
          var verifyConditionView = new VerifyConditionWizard(
              mainPage,
              card,
              clickNext: async () =>
              {
                // Next on the last step finishes the wizard through SelectListo.
                await this.SelectListo(card);
              },
              clickBack: async () =>
              {
                // Wizard back to VerifyPrinting
                await this.ShowScreen(Screen.VerifyPrinting, card, wizardForward: false);
              },
              clickClose: async () =>
              {
                // X Button dismisses popup and sets no listing card selected.
                await this.Close();
              });
          await verifyConditionView.OnAppearingAsync();
          await this.AnimateInScreen(verifyConditionView, wizardForward);
          break;
        default:
          break;
      }
    }

    private async Task AnimateInScreen(ContentView screen, bool rightToLeft, bool useZoomAnimation = false)
    {
      // Zoom grows the new screen from 1% to full size over 400 ms on top of the old one, which
      // does not move.
      if (useZoomAnimation)
      {
        // Animate the new screen into view with a zoom in from camera icon.
        screen.Scale = 0.01;
        this.grid.Children.Add(screen);
        await screen.ScaleTo(1, length: 400, easing: Easing.CubicIn);
      }
      else
      {
        // Default animation with new screen translating in from left or right
        var screenOffScreen = rightToLeft ? this.grid.Width : -1 * this.grid.Width;

        // Animate the new screen over the existing
        screen.TranslationX = screenOffScreen;
        this.grid.Children.Add(screen);
        // Example: with the grid 400 wide and rightToLeft true, the new screen starts at X 400 and
        // both slide for 250 ms, the new one to 0 and the old one to -400; going back mirrors this
        // from -400.
        await Task.WhenAll(
            screen.TranslateTo(0, 0, length: 250, easing: Easing.CubicInOut),
            this.currentView.TranslateTo(-screenOffScreen, 0, length: 250, easing: Easing.CubicInOut));
      }

      // Remove old screen
      this.grid.Children.Remove(this.currentView);

      // The old screen is removed only after the animation ends, and currentView is updated last
      // so the next transition slides this screen out.
      this.currentView = screen;
    }

    private async Task SelectListo(CardAsset card)
    {
      // Set before Close so the chosen card can be read once the popup is gone.
      this.SelectedCard = card;
      await this.Close();
    }
  }
}
