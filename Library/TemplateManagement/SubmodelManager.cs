/*
 * Loads a JSON array of submodel templates and finds every qualifier of type SMT/MappingInfo
 * inside each one. For each such qualifier it records the owning element's idShort, default value
 * and JSON path, so that values can be written back later. The constructor parses the templates
 * first and then builds a case-insensitive map from display name to id, so that order matters.
 * CreateSubmodelInstance looks up a template by display name or id and deep-clones it. It then
 * writes each substitution into every element mapped to that variable, producing a filled submodel
 * while the stored template stays unchanged.
 */
using Newtonsoft.Json.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.TemplateManagement.Models;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.TemplateManagement
{
    public class SubmodelManager
    {
        /// <summary>
        /// Filled once by the constructor and returned as the same list by GetSubmodelMappings, so
        /// callers share it.
        /// </summary>
        private readonly List<SubmodelMapping> _mappings;
        private readonly Dictionary<string, string> _nameMapping;

        public SubmodelManager(string customTemplatesJson)
        {
            _mappings = ParseCustomTemplates(customTemplatesJson);
            // Must run after _mappings is assigned, because CreateTemplateNameToIdMap reads it.
            _nameMapping = CreateTemplateNameToIdMap();
        }

        public List<SubmodelMapping> GetSubmodelMappings() => _mappings;

        public Dictionary<string, string> GetTemplateNameToIdMap() => _nameMapping;

        private Dictionary<string, string> CreateTemplateNameToIdMap()
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var m in _mappings)
            {
                // Templates with a blank name or the "(NoDisplayName)" placeholder set by
                // ParseCustomTemplates are left out. When two names are equal ignoring case, the
                // later template's id wins.
                if (!(string.IsNullOrWhiteSpace(m.Name) || string.Compare(m.Name, "(NoDisplayName)", true) == 0))
                    map[m.Name] = m.Id;
            }
            return map;
        }

        public JToken CreateSubmodelInstance(string submodelKey, List<VariableSubstitution> substitutions)
        {
            // Name and id are both compared ignoring case, and the first template in input order
            // wins. Name is never null here because ParseCustomTemplates substitutes a
            // placeholder, and Id falls back to an empty string.
            var mapping = _mappings.FirstOrDefault(m =>
                m.Name.Equals(submodelKey, StringComparison.OrdinalIgnoreCase) ||
                m.Id.Equals(submodelKey, StringComparison.OrdinalIgnoreCase));
            if (mapping == null)
                throw new Exception($"No submodel found for key '{submodelKey}'.");

            // The deep clone keeps the stored template intact, so each call starts from the
            // unfilled template.
            JToken workingCopy = mapping.CompleteSubmodel.DeepClone();
            // Substitutions are applied in list order, so a later entry for the same variable
            // overwrites an earlier one.
            foreach (var substitution in substitutions)
            {
                // Update all mappingInfo instances that refer to this variable.
                foreach (var info in mapping.MappingInfos.Where(info =>
                             info.VariableName.Equals(substitution.VariableName,
                                 StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    // Paths are relative to the submodel root, so they resolve against this clone;
                    // a path that does not resolve is skipped without error.
                    JToken target = workingCopy.SelectToken(info.Path);
                    if (target != null)
                    {
                        if (info.IsMultiLanguage)
                        {
                            // Force language to be the one provided in the substitution, or default to "en"
                            var determinedLanguage = string.IsNullOrWhiteSpace(substitution.Language)
                                ? "en"
                                : substitution.Language;
                            // The whole value array is replaced, so any other languages the
                            // template held are dropped and one entry remains.
                            var langArray = new JArray
                            {
                                new JObject { ["language"] = determinedLanguage, ["text"] = substitution.Value }
                            };
                            target["value"] = langArray;
                        }
                        else
                        {
                            if (target["value"] != null)
                            {
                                // An existing value is replaced in place, with a null substitution
                                // written as an empty string; valueType is left as it was.
                                target["value"].Replace(substitution.Value ?? "");
                            }
                            else
                            {
                                // An element without a value is given the xs:string valueType and
                                // then the substitution value as is.
                                target["valueType"] = "xs:string";
                                target["value"] = substitution.Value;
                            }
                        }
                    }
                }
            }

            return workingCopy;
        }

        private List<SubmodelMapping> ParseCustomTemplates(string customTemplatesJson)
        {
            var mappings = new List<SubmodelMapping>();
            // Null or blank input yields an empty list, which also leaves the name map empty.
            if (string.IsNullOrWhiteSpace(customTemplatesJson))
                return mappings;

            // The text is read twice: once as typed objects for id and qualifiers, and once as a
            // JArray that keeps the full submodel JSON. Both are then indexed by the same position
            // i.
            var templates = JsonSerializer.Deserialize<List<CustomTemplateSubmodel>>(customTemplatesJson,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (templates == null)
                return mappings;

            JArray jTemplates;
            try
            {
                // If the text does not parse as a JSON array, no templates are loaded at all.
                jTemplates = JArray.Parse(customTemplatesJson);
            }
            catch
            {
                return mappings;
            }

            for (var i = 0; i < templates.Count; i++)
            {
                var submodelDef = templates[i];
                var jSubmodel = jTemplates[i];
                if (jSubmodel != null)
                {
                    var id = submodelDef.Id ?? "";
                    // The display name is the value of the first qualifier whose type is
                    // displayName, ignoring case. Without one, the placeholder is used, which
                    // keeps the template out of the name map.
                    var displayName = submodelDef.Qualifiers?.FirstOrDefault(q =>
                        q.Type?.Equals("displayName", StringComparison.OrdinalIgnoreCase) == true)?.Value ??
                        "(NoDisplayName)";
                    var mappingInfos = ExtractMappingInfos(jSubmodel);

                    var mapping = new SubmodelMapping { Id = id, Name = displayName, CompleteSubmodel = jSubmodel, MappingInfos = mappingInfos };
                    mappings.Add(mapping);
                }
            }

            return mappings;
        }

        private List<MappingInfoRecord> ExtractMappingInfos(JToken jSubmodel)
        {
            var results = new List<MappingInfoRecord>();
            // Recursive descent finds matching qualifiers at any depth, and each qualifier's value
            // names the variable.
            foreach (var q in jSubmodel.SelectTokens("$..qualifiers[?(@.type=='SMT/MappingInfo')]"))
            {
                var varName = q["value"]?.ToString() ?? "";
                // The walk starts at the qualifier and climbs to the nearest object with an
                // idShort, normally the element that owns the qualifiers array; a qualifier with
                // no such ancestor is skipped.
                var parent = FindAncestorWithIdShort(q);
                if (parent == null)
                    continue;

                var fieldName = parent["idShort"]?.ToString() ?? "";
                var isMultiLang = string.Compare(parent["modelType"]?.ToString() ?? "", "MultiLanguageProperty", true) ==
                                  0;
                var defaultValue = ParseDefaultValue(parent, isMultiLang);
                var rawPath = parent.Path;
                // Build a relative path by trimming a leading bracketed index if present.
                var pathPattern = @"^\[\d+\]";
                // Paths start at the parsed array. For example, "[2].submodelElements[0]" matches
                // "[2]", and dropping that and the dot leaves "submodelElements[0]", which
                // SelectToken resolves on the single submodel.
                var pathMatch = Regex.Match(rawPath, pathPattern);
                if (pathMatch.Success)
                {
                    rawPath = rawPath.Substring(pathMatch.Length).TrimStart('.'); // trim leading "[index]."
                }

                results.Add(new MappingInfoRecord
                {
                    VariableName = varName,
                    FieldName = fieldName,
                    DefaultValue = defaultValue,
                    Path = rawPath, // path relative to the submodel root
                    IsMultiLanguage = isMultiLang
                });
            }

            return results;
        }

        /// <summary>
        /// Follows Parent links from the start token and returns the first object that has an
        /// idShort key, or null once the root is passed.
        /// </summary>
        private JObject FindAncestorWithIdShort(JToken start)
        {
            var token = start;
            while (token != null)
            {
                if (token.Type == JTokenType.Object && token["idShort"] != null)
                    return (JObject)token;
                token = token.Parent;
            }

            return null;
        }

        /// <summary>
        /// A string value is returned as is. For a multi-language array, the English text is
        /// preferred, then the first entry's text. Anything else, such as a number, an empty array
        /// or an array on a non-multi-language element, yields an empty string.
        /// </summary>
        private string ParseDefaultValue(JToken parent, bool isMultiLang)
        {
            var valueToken = parent["value"];
            if (valueToken == null)
                return "";
            if (valueToken.Type == JTokenType.String)
                return valueToken.ToString();
            if (valueToken.Type == JTokenType.Array && isMultiLang)
            {
                var arr = (JArray)valueToken;
                var enItem = arr.FirstOrDefault(x =>
                    x["language"]?.ToString().Equals("en", StringComparison.OrdinalIgnoreCase) == true);
                if (enItem != null)
                    return enItem["text"]?.ToString() ?? "";
                if (arr.Count > 0)
                    return arr[0]["text"]?.ToString() ?? "";
            }

            return "";
        }
    }

    // For deserializing the custom template JSON.
    public class CustomTemplateSubmodel
    {
        public string Id { get; set; }
        public string Kind { get; set; }
        public List<Qualifier> Qualifiers { get; set; }
    }

    public class Qualifier
    {
        public string Type { get; set; }
        public string Value { get; set; }
        public string ValueType { get; set; }
    }
}
