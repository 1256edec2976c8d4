using System.Text.Json.Serialization;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;

/// <summary>
/// Request model for adding data to an AAS.
/// </summary>
public class AddDataToAasRequest
{
    /// <summary>
    /// Language is defined as the 2-digit ISO 639-1 language code.
    /// </summary>
    [JsonPropertyName("language")]
    public string? Language { get; set; }
    
    /// <summary>
    /// Starts as an empty list, so it is sent as [] rather than null when not set.
    /// </summary>
    [JsonPropertyName("customTemplateIds")]
    public List<string> CustomTemplateIds { get; set; } = [];
    
    /// <summary>
    /// The Submodel representation as JavaScript Object Notation (JSON).
    /// </summary>
    [JsonPropertyName("data")]
    public object Data { get; set; }
}
