using System.Text.Json.Serialization;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;

/// <summary>
/// Represents the result of an AAS data supply operation
/// </summary>
public class AasDataSupplyResult
{
    /// <summary>
    /// Filled by System.Text.Json from these camelCase names.
    /// </summary>
    [JsonPropertyName("templateId")]
    public string? TemplateId { get; set; }
    
    /// <summary>
    /// Defaults to false when the field is missing from the response.
    /// </summary>
    [JsonPropertyName("success")]
    public bool Success { get; set; }
    
    [JsonPropertyName("message")]
    public string? Message { get; set; }
    
    [JsonPropertyName("generatedSubmodelId")]
    public string? GeneratedSubmodelId { get; set; }
}
