namespace SolsaVia.Core.Entities.Friends {
    /// <summary>
    /// How the user stands with the player whose profile is shown.
    /// </summary>
    public class FriendshipStatus {
        public StatusCode StatusCode { get; set; }
        /// <summary>
        /// The pending request between the two, which the player shown can accept or ignore.
        /// </summary>
        public int? FriendRequestId { get; set; }
    }
}
