/*
 * Describes a template submodel by its id and a list of qualifiers, each giving kind, type, value
 * and value type as strings; every field is nullable and the list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models.Mnestix.Api.Models
{
    public class CustomTemplateSubmodel
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("qualifiers")]
        public List<Qualifier> Qualifiers { get; set; } = new List<Qualifier>();
    }

    public class Qualifier
    {
        [JsonPropertyName("kind")]
        public string? Kind { get; set; }

        [JsonPropertyName("type")]
        public string? Type { get; set; }

        [JsonPropertyName("value")]
        public string? Value { get; set; }

        [JsonPropertyName("valueType")]
        public string? ValueType { get; set; }
    }
}
