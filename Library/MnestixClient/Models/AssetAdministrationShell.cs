/*
 * Holds the identifier pair of an asset administration shell; without JsonPropertyName attributes,
 * the JSON names follow the serializer's naming settings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models
{
    public class AssetAdministrationShell
    {
        public string Id { get; set; }
        public string IdShort { get; set; }
    }
}
