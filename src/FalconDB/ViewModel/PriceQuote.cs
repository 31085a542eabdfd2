using System;
using System.Runtime.CompilerServices;
using Garsania;

namespace FalconDB.ViewModel
{
    /// <summary>
    /// Store a quoted price payload.
    /// </summary>
    public class PriceQuote
    {
        /// <summary>
        /// These are the states of a quote; only OK shows a number in PriceDisplayAtQuantity.
        /// </summary>
        public enum Status
        {
            Fetching = 0,
            OK = 1,
            NoPrice = 2,
            Error = 3,
            Unknown = 4
        }

        /// <summary>
        /// 86,400,000 ms = 24 h; a quote older than one day counts as stale.
        /// </summary>
        public const long PRICE_EXPIRE_TIME = 86400000;     // 864e5

        public int SkuId { get; set; }

        public double Price { get; set; }

        public DateTime FetchTime { get; set; }

        public string CurrencySymbol { get; set; }

        public Status PriceStatus { get; set; }

        public bool IsStale
        {
            get
            {
                // Uses local time on both sides, so FetchTime must also be set from DateTime.Now.
                return (long)(DateTime.Now - FetchTime).TotalMilliseconds > PRICE_EXPIRE_TIME;
            }
        }

        public string PriceDisplay
        {
            get
            {
                return PriceDisplayAtQuantity(1);
            }
        }

        /// <summary>
        /// Returns a displayable string with the price multiplied by the given quantity.
        /// While fetching, on error, or without a price, returns a placeholder text instead.
        /// </summary>
        /// <param name="quantity">The quantity to multiply the price by, when formatting the currency float string</param>
        /// <returns></returns>
        public string PriceDisplayAtQuantity(int quantity)
        {
            if (PriceStatus == Status.Fetching)
            {
                return "$...";
            }
            else if (PriceStatus == Status.Error)
            {
                return "$err";
            }
            else if (PriceStatus == Status.NoPrice)
            {
                return "NA";
            }
            else
            {
                // The n2 format gives two decimals with group separators in the current culture,
                // e.g. 1234.5 × 2 shows "$2,469.00".
                return $"{CurrencySymbol}{(Price*quantity):n2}";
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PriceQuote()
        {
            // A new quote starts in Fetching with the current time, so it shows "$..." and is not
            // stale until a day passes.
            PriceStatus = Status.Fetching;
            FetchTime = DateTime.Now;
            CurrencySymbol = "$";
        }

        public override string ToString()
        {
            return PriceDisplay;
        }

    }
}
