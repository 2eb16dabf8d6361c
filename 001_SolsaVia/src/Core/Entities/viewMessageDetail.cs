/*
 * Describes how to view a message: the action as an enum name, the base and full URLs, the
 * message, a title and whether an authorization token is needed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolsaVia.Core.Entities {
    public class ViewMessageDetail {
        [JsonConverter(typeof(StringEnumConverter))]
        public ViewMessageAction ViewAction { get; set; }
        public string BaseUrl { get; set; }
        public string Url { get; set; }
        public Message Message { get; set; }
        public string Title { get; set; }
        public bool RequiresAuthorizationToken { get; set; }
    }
}
