using System.Text.Json.Serialization;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;

/// <summary>
/// Answer of the AAS creator: whether the shell was created, and its ID and short ID.
/// </summary>
public class CreateAasResponse
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("shortId")]
    public string? ShortId { get; set; }
}
