/*
 * Holds the asset and AAS ids that GenerateAasIdsAsync deserializes, mapped by JSON name through
 * System.Text.Json attributes.
 */
using System.Text.Json.Serialization;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;

public class AasIds
{
    [JsonPropertyName("assetId")]
    public string? AssetId { get; set;}
    
    [JsonPropertyName("assetIdShort")]
    public string? AssetIdShort { get; set; }
    
    [JsonPropertyName("aasId")]
    public string? AasId { get; set;}
    
    
    [JsonPropertyName("aasIdShort")]
    public string? AasIdShort { get; set;}
}
