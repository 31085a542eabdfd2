namespace SolnoLin.Model
{
    /// <summary>
    /// Define the list of conditions from ElreFen.
    /// </summary>
    /// <remarks>
    /// These aren't the true elrefen IDs, those are mapped through
    /// <see cref="ElreFenIds.Conditions"/>
    /// </remarks>
    public enum Condition
    {
        /// <summary>
        /// These local values are mapped to ElreFen IDs elsewhere, per the remarks above.
        /// </summary>
        Unknown = 0,
        NearMint = 1,
        LightlyPlayed = 2,
        ModeratelyPlayed = 3,
        HeavilyPlayed = 4,
        Damaged = 5,
        Unopened = 6
    }
}
