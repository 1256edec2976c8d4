using System.Text.Json.Serialization;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;

/// <summary>
/// Represents an Asset Administration Shell (AAS).
/// </summary>
public class Aas
{
    /// <summary>
    /// A unique identifier for the AAS.
    /// </summary>
    [JsonPropertyName("aasId")]
    public string? AasId { get; set; }

    /// <summary>
    /// A short identifier for the asset associated with the AAS.
    /// </summary>
    [JsonPropertyName("assetIdShort")]
    public string? AssetIdShort { get; set; }
}
