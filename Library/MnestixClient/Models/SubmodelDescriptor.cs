/*
 * Holds the identifier pair of a submodel; without attributes, its JSON names follow the
 * serializer's settings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models
{
    public class SubmodelDescriptor
    {
        public string Id { get; set; }
        public string IdShort { get; set; }
    }
}
