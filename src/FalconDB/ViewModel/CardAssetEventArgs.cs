/*
 * Event payload carrying a card and an optional property name, both fixed at construction.
 */
using System;
using Xamarin.Forms;
using FalconDB;

namespace FalconDB.ViewModel
{
    public class CardAssetEventArgs : EventArgs
    {
        public CardAsset Card { get; private set; }

        public string PropertyName { get; private set; }

        public CardAssetEventArgs(CardAsset card, string propertyName = null)
        {
            Card = card;
            // Left null when the caller passes none.
            PropertyName = propertyName;
        }
    }
}
