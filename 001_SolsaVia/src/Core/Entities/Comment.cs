/*
 * Holds one message with its sender, text, creation date and what the current user may do with it.
 */
using Newtonsoft.Json;
using System;

namespace SolsaVia.Core.Entities
{
    public class Comment
    {
        [JsonProperty("CreateDate")]
        public DateTime Date { get; set; }
        [JsonProperty("MessageId")]
        public int CommentId { get; set; }
        /// <summary>
        /// NullValueHandling.Ignore skips a JSON null for UserCanDelete, so IsDeletable stays false
        /// rather than Json.NET failing to put null into a non-nullable bool; UserCanUpdate below
        /// works the same way.
        /// </summary>
        [JsonProperty("UserCanDelete", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsDeletable { get; set; }
        [JsonProperty("UserCanUpdate", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsUpdatable { get; set; }
        [JsonProperty("SenderPassportId")]
        public int SenderId { get; set; }
        public string SenderName { get; set; }
        [JsonProperty("SenderProfileImageURL")]
        public string SenderProfilePictureUrl { get; set; }
        [JsonProperty("MessageText")]
        public string Text { get; set; }
    }
}
