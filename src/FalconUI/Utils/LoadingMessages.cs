/*
 * Supplies a pseudo-random loading message from a fixed pool of lines themed around three trading
 * card games. The pick comes from the current clock tick count rather than a random number
 * generator, so calls made close together in time can return the same message.
 */
using System;

namespace FalconUI.Utils {
    /// <summary>
    /// Holds no state beyond the message array, which static initialisation fills before
    /// GetRandomLoadingString first runs, so a call never sees a missing array.
    /// </summary>
    public static class LoadingMessages {
        public static string GetRandomLoadingString() {
            // The index is the tick count modulo the pool length. DateTime.Now.Ticks is never
            // negative, so the remainder lies between 0 and Length minus 1; for example, 23 ticks
            // with 10 strings picks index 3. An empty pool would make the modulo throw
            // DivideByZeroException.
            int rand = (int)(DateTime.Now.Ticks % loadingStrings.Length);
            return loadingStrings[rand];
        }

        /// <summary>
        /// Entries are plain display text grouped by #region per game. The regions are preprocessor
        /// markers only and do not change the array, so lines can be added or removed anywhere and
        /// the selection adapts through Length. Each string is shown exactly as written, including
        /// the trailing ellipses and the escaped quotes.
        /// </summary>
        static string[] loadingStrings = new string[] { 
            "Motivating your peers...",
            "Questing for knowledge...",
            "Going beyond...",
            "Inspiring passion...",
            "Community for all!",

            #region MAGIC the Gathering
            "Sleeving the deck...",
            "Shuffling our deck...",
            "Studying the comprehensive rules...",
            "Pile shuffling for good measure...",
            "Making sure all cards face the same direction...",
            "Counting the cards left in my deck...",
            "Calling for a judge...",
            "Taking an extra turn...",
            "Tilting after tragic misplay...",
            "Inhaling the smell of freshly opened packs...",
            "Incessantly flicking the cards in hand...",
            "Remembering to play more carefully next time...",
            "Drawing for turn...",
            "Topdecking for the win...",
            "Thinking about taking a mulligan...",
            "Pondering my pack 1 pick 1...",
            "De-sideboarding my deck between matches...",
            "Filling out my match slip...",
            "Hunting the wumpus...",
            "Darkening confidants...",
            "Priming titans...",
            "Filling aether vials...",
            "Potty training the young pyromancers...",
            "Tapping for mana...",
            "Untap, upkeep, draw...",
            "Flashing back a cryptic command...",
            "Pondering the top three cards...",
            "Watering lotuses...",
            "Countering counterspells...",
            "Cracking a fetch...",
            "Bolting the birds...",
            "Emptying goblin warrens...",
            "Spawning slivers...",
            "Training Shivan dragons...",
            "Clicking vendillions...",
            "Patching torn aeons...",
            "Liberating Karn...",
            "Gluing Kiki's mirror back together...",
            "Growing the tarmogoyf...",
            "Changing incandescent soulstokes to eco-friendly flourescents...",
            "Reassembling skeletons...",
            "Spinning glasses with Kira...",
            "Raredrafting a foil goyf...",
            "Patching mana leaks...",
            "Dredging...",
            "Paying for pact on upkeep...",
            "Pulsing maelstrom...",
            "Polishing the city of brass...",
            "Evolving the wilds...",
            "Time walking...",
            "Aligning hedrons...",
            "Watering saprolings...",
            "Sneaking in a Cheatyface...",
            "Hit our swans, draw some cards...",
            "Chalice on zero...",
            "Loading squirrels...",
            "Assembling contraptions...",
            "Still loading Meandering Towershell...",
            #endregion
            #region Pokémon
                "Please wait while we heal your Pokémon...",
                "A wild loading screen has appeared!",
                "Want to trade your Celebi for my Rattata?",
                "I like shorts! They're comfy and easy to wear!",
                "Catching 'em all...",
                "Gotta scan 'em all!",
                "Setting down the Prize Cards...",
                "Hunting for Shineys...",
                "Calculating weakness...",
                "Using \"splash\" - Critical Hit!",
                "Loading app...it's super effective!",
                "Cracking open the secret rares...",
                "We love to Raichu loading messages...",
                "Consulting the Professor...",
                "Updating the Pokédex...",
                "Loading app...don't Jynx it!",
                "Feeding the Snorlax...",
                "Yo! Champ in making!",
                "Calculating IVs...",
                "Consulting Bill...",
                "Get Onix-pected value in the Market Place...",
                "Kakuna Rattata - it means no worries!",
            #endregion
            #region Yu-Gi-Oh
                "You’re Activating My Trap Card...",
                "Assembling the Millennium Puzzle...",
                "Readying Duel Disks...",
                "Summoning the ultimate wizard in terms of attack and defense...",
                "Sending high prices to the Shadow Realm...",
                "Always keep phone in Attack Position for scanning...",
                "Re-calculating Life Points...",
                "Summoning up Market Price...",
                "It's time to S-s-s-s-s-s- Scan!",
                "Throwing Exodia off the boat...",
                "Revving up Duel Runners...",
                "Setting sail to Duelist Kingdom...",
                "Fusing the best deals...",
                "Waiting for Stratos to Come Back...",
                "Searching for Pen and Paper...",
                "Ban List?",
                "Unleashing Brooklyn Rage...",
                "Building the Overlay Network...",
                "Checking Grandpa’s Deck for Pathetic Cards..."
            #endregion
        };
    }
}
