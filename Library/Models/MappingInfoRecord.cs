/*
 * Mutable record tying a variable name to a field name, a default value and a path.
 */
namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;

    public record MappingInfoRecord
    {
        public string VariableName { get; set; }
        public string FieldName { get; set; }
        public string DefaultValue { get; set; }
        public string Path { get; set; }
    }
