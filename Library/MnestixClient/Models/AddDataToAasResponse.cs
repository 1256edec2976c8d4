/*
 * Wraps the list of per-item data-supply results returned after adding data to an asset
 * administration shell; the list is initialised empty, so it is never null unless assigned null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models
{
    public class AddDataToAasResponse
    {
        [JsonPropertyName("results")]
        public List<AasDataSupplyResult> Results { get; set; } = new List<AasDataSupplyResult>();
    }
}
