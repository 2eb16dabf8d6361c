namespace SolsaVia.Core.Entities.Friends {
    /// <summary>
    /// How the user stands with the player whose profile is shown.
    /// </summary>
    public class FriendshipStatus {
        public StatusCode StatusCode { get; set; }
    }
}
