/*
 * Carries a structured error payload with type, title, status, detail and instance fields, plus
 * any further members collected under "extensions".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models
{
    public class ProblemDetails
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; }

        /// <summary>
        /// Nullable, so a missing status stays null instead of reading as zero.
        /// </summary>
        [JsonPropertyName("status")]
        public int? Status { get; set; }

        [JsonPropertyName("detail")]
        public string Detail { get; set; }

        [JsonPropertyName("instance")]
        public string Instance { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so callers can add to it or enumerate it without a null
        /// check.
        /// </summary>
        [JsonPropertyName("extensions")]
        public Dictionary<string, object> Extensions { get; set; } = new Dictionary<string, object>();
    }
}
