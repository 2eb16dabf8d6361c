/*
 * Holds one advertisement as read from JSON. Json.NET maps the service's field names, such as
 * BannerImageURL and DisplaySeconds, onto shorter property names, and Duration stays null when
 * DisplaySeconds is missing or null.
 */
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities
{
    public class AdInfo
    {
        [JsonProperty("BannerImageURL")]
        public string BannerUrl { get; set; }
        [JsonProperty("DisplaySeconds")]
        public int? Duration { get; set; }
        [JsonProperty("AdContainerId")]
        public string Id { get; set; }
        [JsonProperty("LinkUrl")]
        public string Link { get; set; }
        [JsonProperty("LinkText")]
        public string Text { get; set; }
    }
}
