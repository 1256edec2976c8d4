/*
 * Template mapping models: a mapping entry locating a variable's field by JSON path, a template
 * with its entries, and a value to substitute.
 */
using Newtonsoft.Json.Linq;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.TemplateManagement.Models;
public class MappingInfoRecord
{
    public string VariableName { get; set; }
    public string FieldName { get; set; }
    public string DefaultValue { get; set; }
    public string Path { get; set; }
    public bool IsMultiLanguage { get; set; }
}

public class SubmodelMapping
{
    public string Id { get; set; }
    public string Name { get; set; }
    public JToken CompleteSubmodel { get; set; }
    public List<MappingInfoRecord> MappingInfos { get; set; } = [];
}

public class VariableSubstitution
{
    public string VariableName { get; set; }
    public string Value { get; set; }

    /// <summary>
    /// SubmodelManager uses "en" when this is null or blank.
    /// </summary>
    public string? Language { get; set; } = "en";
}
