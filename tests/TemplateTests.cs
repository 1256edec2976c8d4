/*
 * Exercises SubmodelManager and NestedDataBuilder without a server. SubmodelManager is built from
 * template JSON; the tests check its mappings and name-to-id map, and that CreateSubmodelInstance
 * fills a copy of a template by variable name while leaving the stored one unchanged. The
 * NestedDataBuilder tests cover how item names become nested data, how parent ids link products
 * into a tree, and the bill-of-material JSON listing a product's direct children.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DppGeneration.Helper;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.TemplateManagement;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Tests;

public class TemplateTests
{
    [Fact]
    public void LoadSubmodels_MapsDisplayNamesToIds_AndLeavesOutUnnamedTemplates()
    {
        var templates = JArray.Parse(Workbooks.TemplatesJson);
        // A template with no display name shows in the mappings as "(NoDisplayName)" but is left
        // out of the name-to-id map.
        templates.Add(new JObject { ["id"] = "urn:unnamed", ["kind"] = "Template" });

        var manager = new SubmodelManager(templates.ToString());

        Assert.Equal(["TemplateA", "TemplateB", "(NoDisplayName)"], manager.GetSubmodelMappings().Select(m => m.Name));
        // Each entry reads VariableName=FieldName:DefaultValue for the first template's three
        // elements.
        Assert.Equal(["Length=Length:0", "Width=Width:0", "Description=Description:Mechanical data"],
            manager.GetSubmodelMappings()[0].MappingInfos.Select(i => $"{i.VariableName}={i.FieldName}:{i.DefaultValue}"));
        Assert.Equal(new Dictionary<string, string> { ["TemplateA"] = "urn:stand-in:template:A", ["TemplateB"] = "urn:stand-in:template:B" },
            manager.GetTemplateNameToIdMap());
    }

    [Fact]
    public void CreateSubmodelInstance_FillsMappedElements_AndLeavesTheTemplateUnchanged()
    {
        var manager = new SubmodelManager(Workbooks.TemplatesJson);

        // A lower-case template name and an upper-case variable name still match; setting Language
        // turns the value into a language-tagged text list.
        var a = manager.CreateSubmodelInstance("templatea",
            [new() { VariableName = "LENGTH", Value = "100" }, new() { VariableName = "Description", Value = "Stahl", Language = "de" }]);
        var b = manager.CreateSubmodelInstance("urn:stand-in:template:B", [new() { VariableName = "Width", Value = "60" }]);

        Assert.Equal("100", (string)a["submodelElements"][0]["value"]);
        Assert.Equal("""[{"language":"de","text":"Stahl"}]""", a["submodelElements"][2]["value"].ToString(Formatting.None));
        // TemplateB is found by id, and its Width sits nested as the second entry inside the first
        // element's value.
        Assert.Equal("60", (string)b["submodelElements"][0]["value"][1]["value"]);
        // The stored template keeps its default "0" after an instance was filled.
        Assert.Equal("0", (string)manager.GetSubmodelMappings()[0].CompleteSubmodel["submodelElements"][0]["value"]);
        Assert.Throws<Exception>(() => manager.CreateSubmodelInstance("TemplateZ", []));
    }

    [Fact]
    public void BuildNestedData_NestsUnderscoreSeparatedNames()
    {
        var product = new Product
        {
            Submodels =
            {
                ["Mechanics"] = new Submodel
                {
                    Items = { ["a"] = new SubmodelItem { Name = "Size_Length", RawValue = "100" }, ["b"] = new SubmodelItem { Name = "Width" } }
                }
            }
        };

        var data = (Dictionary<string, object>)NestedDataBuilder.BuildNestedData(product)["data"];

        // Traced from these items, "Size_Length" splits on the underscore into key "size" holding
        // "LENGTH", while "Width" with no RawValue stays a top-level key with value "".
        Assert.Equal("100", ((Dictionary<string, object>)data["size"])["LENGTH"]);
        Assert.Equal("", data["Width"]);
    }

    [Fact]
    public void BuildProductHierarchy_LinksChildrenToParents_AndRejectsCycles()
    {
        var parent = new Product { ID = "P1" };
        var child = new Product { ID = "P2", ParentId = "P1" };
        var orphan = new Product { ID = "P3", ParentId = "P9" };

        // Roots come back in input order; the orphan whose parent P9 is absent counts as a root,
        // and the child is only reachable through its parent.
        Assert.Equal([parent, orphan], NestedDataBuilder.BuildProductHierarchy([child, parent, orphan]));
        Assert.Equal([child], parent.ChildProducts);
        // Two products naming each other as parent form a cycle and throw.
        Assert.Throws<InvalidOperationException>(() => NestedDataBuilder.BuildProductHierarchy(
            [new Product { ID = "A", ParentId = "B" }, new Product { ID = "B", ParentId = "A" }]));
    }

    [Fact]
    public void GenerateBomJson_ListsDirectChildrenWithTheirAasIds()
    {
        var parent = new Product { ID = "P1", Name = "One", AasId = "urn:aas:1" };
        var child = new Product { ID = "P2", ParentId = "P1", AasId = "urn:aas:2" };
        var grandchild = new Product { ID = "P3", ParentId = "P2", AasId = "urn:aas:3" };
        NestedDataBuilder.BuildProductHierarchy([parent, child, grandchild]);

        var entity = NestedDataBuilder.GenerateBomJson(parent)["statements"].Single();

        Assert.Equal(("urn:aas:1", "One"), ((string)entity["globalAssetId"], (string)entity["idShort"]));
        // Only the direct child P2 is listed, not the grandchild; having no Name, it shows its ID
        // as idShort.
        Assert.Equal("urn:aas:2|P2", string.Join(";", entity["statements"].Select(s => $"{s["globalAssetId"]}|{s["idShort"]}")));
        // A product without children gets no bill of material at all.
        Assert.Null(NestedDataBuilder.GenerateBomJson(grandchild));
    }
}
