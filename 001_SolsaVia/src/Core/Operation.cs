namespace SolsaVia.Core
{
    /// <summary>
    /// What a registration change does to an entry.
    /// </summary>
    public enum Operation
    {
        Create,
        Delete
    }
}
