namespace SolsaVia.Enums
{
    /// <summary>
    /// Where the tee shot finished; HoleStat.FairwayLie holds the name.
    /// </summary>
    public enum FairwayLie
    {
        Fairway,
        Rough,
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Where a missed green was missed across the line of play; HoleStat.GreenX holds the name.
    /// </summary>
    public enum GreenXLie
    {
        Left,
        Right
    }

    /// <summary>
    /// Where a missed green was missed along the line of play; HoleStat.GreenY holds the name.
    /// </summary>
    public enum GreenYLie
    {
        Long,
        Short
    }
}
