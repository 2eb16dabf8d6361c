using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolsaVia.Core.Entities.Friends {
    /// <summary>
    /// A friend request the user sent or received; SenderOrRecipientPassportId is the other
    /// player.
    /// </summary>
    public class FriendRequest {
        public int FriendRequestId { get; set; }
        public int SenderOrRecipientPassportId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public Gender Gender { get; set; }
        [JsonProperty("ThumbnailUrl")]
        public string ProfilePictureUrl { get; set; }
    }
}
