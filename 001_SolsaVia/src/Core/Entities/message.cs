/*
 * Inbox message with its sender, text, link, read flag and type; several JSON keys map onto
 * shorter property names.
 */
using System;
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities {
    public class Message {
        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreationDate { get; set; }
        [JsonProperty(PropertyName = "MessageId")]
        public int Id { get; set; }
        public string LinkType { get; set; }
        public string LinkValue { get; set; }
        public bool Read { get; set; }
        /// <summary>
        /// Read from SenderPassportId; it is nullable, so a null sender in the payload stays null.
        /// </summary>
        [JsonProperty(PropertyName = "SenderPassportId")]
        public int? SenderId { get; set; }
        public string SenderName { get; set; }
        [JsonProperty(PropertyName = "MessageText")]
        public string Text { get; set; }
        /// <summary>
        /// The message type appears both as this id and as the code read from MessageTypeCode.
        /// </summary>
        public int? MessageTypeId { get; set; }
        [JsonProperty(PropertyName = "MessageTypeCode")]
        public string Code { get; set; }
    }
}
