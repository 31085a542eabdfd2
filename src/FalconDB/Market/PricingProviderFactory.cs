using System.Collections.Generic;
using System.Linq;

namespace FalconDB.Market
{
    /// <summary>
    ///     Factory class to retirieve the necessary <see cref="IPricingProvider"/>.
    /// </summary>
    public static class PricingProviderFactory
    {
        /// <summary>
        /// Unknown enum values yield null, so callers must check before use.
        /// </summary>
        public static IPricingProvider GetProvider(PricingProvider provider)
        {
            switch(provider)
            {
                case PricingProvider.ElreFenMid:
                    return ProviderMelrorenMid.Instance;
                case PricingProvider.ElreFenLow:
                    return ProviderMelrorenLow.Instance;
                case PricingProvider.ElreFenMarketSpecific:
                    return ProviderMelrorenMarketSpecific.Instance;
                case PricingProvider.ElreFenDirectLow:
                    return ProviderMelrorenDirectLow.Instance;
                case PricingProvider.ElreFenMarketGeneral:
                    return ProviderMelrorenMarketGeneral.Instance;
                case PricingProvider.ElreFenTradeInHigh:
                    return ProviderMelrorenTradeInHigh.Instance;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    ///     Extension methods for the pricing provider enumeration metadata.
    /// </summary>
    public static class PricingUtils
    {
        #region Settings and display values

        /// <summary>
        /// These values are persisted in settings; changing one makes previously stored settings
        /// fall back to the market-specific default.
        /// </summary>
        private const string SET_ELREFEN_MID = "ElreFenMid";
        private const string SET_ELREFEN_LOW = "ElreFenLow";
        private const string SET_ELREFEN_MKT = "ElreFenMarket";
        private const string SET_ELREFEN_DLW = "ElreFenDirectLow";
        private const string SET_ELREFEN_MKG = "ElreFenMarketGeneral";
        private const string SET_ELREFEN_TIH = "ElreFenTradeInHigh";

        /// <summary>
        /// Display labels also drive parsing in GetFromDisplayString, so each must stay unique and
        /// match exactly, case included.
        /// </summary>
        private const string DISP_ELREFEN_MID = "Marketplace Mid";
        private const string DISP_ELREFEN_LOW = "Marketplace Low";
        private const string DISP_ELREFEN_MKT = "Market Price";
        private const string DISP_ELREFEN_DLW = "Direct Low";
        private const string DISP_ELREFEN_MKG = "Market Price (General Condition)";
        private const string DISP_ELREFEN_TIH = "Trade-In High";

        /// <summary>
        ///     Returns a string meant for display in the pricing provider UI selection boxes.
        /// </summary>
        /// <param name="provider">The pricing provider on which to call the method.</param>
        /// <returns>The display string.</returns>
        public static string GetDisplayString(this PricingProvider provider)
        {
            switch(provider)
            {
                case PricingProvider.ElreFenMid:
                    return DISP_ELREFEN_MID;
                case PricingProvider.ElreFenLow:
                    return DISP_ELREFEN_LOW;
                case PricingProvider.ElreFenMarketSpecific:
                    return DISP_ELREFEN_MKT;
                case PricingProvider.ElreFenDirectLow:
                    return DISP_ELREFEN_DLW;
                case PricingProvider.ElreFenMarketGeneral:
                    return DISP_ELREFEN_MKG;
                case PricingProvider.ElreFenTradeInHigh:
                    return DISP_ELREFEN_TIH;
                default:
                    // Unmapped providers get an empty label, which GetFromDisplayString reads back
                    // as the market-specific provider.
                    return string.Empty;
            }
        }

        /// <summary>
        ///     Derives a <see cref="PricingProvider"/> value from the display string.
        /// </summary>
        /// <param name="providerDisplay">The display string to use.</param>
        /// <returns>The derived pricing provider.</returns>
        public static PricingProvider GetFromDisplayString(string providerDisplay)
        {
            switch(providerDisplay)
            {
                case DISP_ELREFEN_MID:
                    return PricingProvider.ElreFenMid;
                case DISP_ELREFEN_LOW:
                    return PricingProvider.ElreFenLow;
                case DISP_ELREFEN_MKT:
                    return PricingProvider.ElreFenMarketSpecific;
                case DISP_ELREFEN_DLW:
                    return PricingProvider.ElreFenDirectLow;
                case DISP_ELREFEN_MKG:
                    return PricingProvider.ElreFenMarketGeneral;
                case DISP_ELREFEN_TIH:
                    return PricingProvider.ElreFenTradeInHigh;
                default:
                    // Any unrecognised or null label falls back to the market-specific provider
                    // instead of failing.
                    return PricingProvider.ElreFenMarketSpecific;
            }
        }

        /// <summary>
        ///     Returns that string to be stored in the Settings file.
        /// </summary>
        /// <param name="provider">The pricing provider on which to call the method.</param>
        /// <returns>The string value to store in the settings file.</returns>
        public static string GetSettingsValue(this PricingProvider provider)
        {
            switch(provider)
            {
                case PricingProvider.ElreFenMid:
                    return SET_ELREFEN_MID;
                case PricingProvider.ElreFenLow:
                    return SET_ELREFEN_LOW;
                case PricingProvider.ElreFenMarketSpecific:
                    return SET_ELREFEN_MKT;
                case PricingProvider.ElreFenDirectLow:
                    return SET_ELREFEN_DLW;
                case PricingProvider.ElreFenMarketGeneral:
                    return SET_ELREFEN_MKG;
                case PricingProvider.ElreFenTradeInHigh:
                    return SET_ELREFEN_TIH;
                default:
                    // Unmapped providers store an empty string, which GetFromSetting reads back as
                    // the market-specific provider.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Inverse of GetSettingsValue: the match is exact and case-sensitive, and null or unknown
        /// values give the market-specific provider.
        /// </summary>
        public static PricingProvider GetFromSetting(string providerSetting)
        {
            switch(providerSetting)
            {
                case SET_ELREFEN_MID:
                    return PricingProvider.ElreFenMid;
                case SET_ELREFEN_LOW:
                    return PricingProvider.ElreFenLow;
                case SET_ELREFEN_MKT:
                    return PricingProvider.ElreFenMarketSpecific;
                case SET_ELREFEN_DLW:
                    return PricingProvider.ElreFenDirectLow;
                case SET_ELREFEN_MKG:
                    return PricingProvider.ElreFenMarketGeneral;
                case SET_ELREFEN_TIH:
                    return PricingProvider.ElreFenTradeInHigh;
                default:
                    return PricingProvider.ElreFenMarketSpecific;
            }
        }
        #endregion

        /// <summary>
        ///     Utility function to partition a collection of results to process in chunks, such as when
        ///     hitting an API limit.
        /// </summary>
        /// <typeparam name="T">The type of the collection elements.</typeparam>
        /// <param name="sequence">The original collection to split.</param>
        /// <param name="size">The chunk size to split the collection into.</param>
        /// <returns>An enumerator.</returns>
        public static IEnumerable<IEnumerable<T>> Partition<T>(this IEnumerable<T> sequence, int size)
        {
            // Size must be positive: a negative size throws when the list is created, and with
            // zero the count never equals size, so everything arrives in one chunk.
            List<T> partition = new List<T>(size);
            foreach(T item in sequence)
            {
                partition.Add(item);
                if(partition.Count == size)
                {
                    // A fresh list is created after each yield so chunks already handed out are
                    // not altered later; for example 7 items with size 3 give chunks of 3, 3 and
                    // 1.
                    yield return partition;
                    partition = new List<T>(size);
                }
            }

            // The final partial chunk is returned only if it has items, so an empty sequence
            // yields no chunks.
            if(partition.Count > 0)
            {
                yield return partition;
            }
        }
    }
}
