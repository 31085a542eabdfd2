/*
 * Plays short sound effects for app events and scanned prices, mapping each Effect to one of six
 * mp3 files that Load preloads. Play checks the PlaySounds setting on every call, so toggling it
 * takes effect immediately.
 */
using Xamarin.Forms;
using Garsania.Services;
using Garsania.UI.Platform;

namespace FalconUI.Utils {
    public static class Sound {
        public enum Effect { Loaded, Scanned, PriceBulk, PriceLow, PriceMed, PriceHigh }

        /// <summary>
        /// Resolved once, when the class is first used.
        /// </summary>
        static IAudio audio = DependencyService.Get<IAudio>();

        public static void Load() {
            audio.PreloadAudioFile("pickup1.mp3");
            audio.PreloadAudioFile("pickup2.mp3");
            audio.PreloadAudioFile("pickup3.mp3");
            audio.PreloadAudioFile("pickup5.mp3");
            audio.PreloadAudioFile("pickup8.mp3");
            audio.PreloadAudioFile("pickup9.mp3");
        }
        public static void Play(Effect effect) {
            if (Settings.PlaySounds) {
                switch (effect) {
                    case Effect.Loaded: audio.PlayAudioFile("pickup3.mp3"); break;
                    case Effect.Scanned: audio.PlayAudioFile("pickup9.mp3"); break;
                    case Effect.PriceBulk: audio.PlayAudioFile("pickup1.mp3"); break;
                    case Effect.PriceLow: audio.PlayAudioFile("pickup2.mp3"); break;
                    case Effect.PriceMed: audio.PlayAudioFile("pickup5.mp3"); break;
                    case Effect.PriceHigh: audio.PlayAudioFile("pickup8.mp3"); break;
                    default: break;
                }
            }
        }
        /// <summary>
        /// Each band includes its lower bound: 0.99 gives PriceBulk, 1.00 and 4.99 give PriceLow,
        /// 5.00 and 19.99 give PriceMed, and 20.00 and above give PriceHigh. Negative prices count
        /// as bulk.
        /// </summary>
        public static void PlayForPrice(double price) {
            if (price < 1.00) Play(Effect.PriceBulk);
            else if (price < 5.00) Play(Effect.PriceLow);
            else if (price < 20.00) Play(Effect.PriceMed);
            else Play(Effect.PriceHigh);
        }
    }
}
