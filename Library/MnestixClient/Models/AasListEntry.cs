using System.Text.Json.Serialization;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;

/// <summary>
/// Represents an entry in the Asset Administration Shell (AAS) list.
/// </summary>
public class AasListEntry
{
    /// <summary>
    /// URL to the thumbnail image of the asset/product.
    /// </summary>
    [JsonPropertyName("thumbnailUrl")]
    public string? ThumbnailUrl { get; set; }

    /// <summary>
    /// Unique identifier for the AAS.
    /// </summary>
    [JsonPropertyName("aasId")]
    public string? AasId { get; set; }

    /// <summary>
    /// Unique identifier for the asset.
    /// </summary>
    [JsonPropertyName("assetId")]
    public string? AssetId { get; set; }

    /// <summary>
    /// Manufacturer-specific product designation (localized, keyed by language code).
    /// </summary>
    [JsonPropertyName("manufacturerProductDesignation")]
    public Dictionary<string, string>? ManufacturerProductDesignation { get; set; }

    /// <summary>
    /// Name of the asset manufacturer (localized, keyed by language code).
    /// </summary>
    [JsonPropertyName("manufacturerName")]
    public Dictionary<string, string>? ManufacturerName { get; set; }

    /// <summary>
    /// Product group designation.
    /// </summary>
    [JsonPropertyName("productGroup")]
    public string? ProductGroup { get; set; }
}
