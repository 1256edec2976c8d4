/*
 * Drives MnestixApiClient and BasyxApiClient against the in-process server of the StandIn fixture,
 * which xUnit creates once and shares with every test in this class. The first test follows one
 * shell from id generation through creation, listing, derived-from lookup and data ingestion, and
 * reads each result back through the Basyx client. The second checks that a failed call throws
 * HttpRequestException with a message built as "Error {status} on {path}: {detail}". The third
 * runs create, read, update and delete over shells, submodels and asset links.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DppGeneration.Helper;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.TemplateManagement;
using static Zenmetor.AAS.Mnestix.EtlDemonstrator.Tests.StandIn;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Tests;

public class ClientTests(StandIn standIn) : IClassFixture<StandIn>
{
    [Fact]
    public async Task MnestixApiClient_GeneratesIds_CreatesAndListsShells_AndIngestsData()
    {
        var mnestix = standIn.Mnestix();
        var basyx = standIn.Basyx();

        // Called with no argument this yields a fresh set of ids; passing the asset short id back
        // yields the same AasId, so the shell id follows from the asset short id.
        var ids = await mnestix.GenerateAasIdsAsync();
        Assert.Equal(ids.AasId, (await mnestix.GenerateAasIdsAsync(ids.AssetIdShort)).AasId);
        // Three requested submodel ids must all differ.
        Assert.Equal(3, (await mnestix.GenerateSubmodelIdsAsync(3)).Distinct().Count());

        // The default template is stored with kind Template, yet the submodel it gives a new shell
        // reads back with kind Instance, as the assertion below shows.
        await mnestix.AddDefaultSubmodelTemplateAsync(new { kind = "Template", id = "urn:test:default", idShort = "Nameplate" });
        var created = await mnestix.CreateAasAsync(ids.AssetIdShort);
        Assert.Equal((true, ids.AasId, ids.AssetIdShort), (created.Success, created.Id, created.ShortId));
        var entry = Assert.Single(await mnestix.GetAasListEntriesAsync(), e => e.AasId == ids.AasId);
        Assert.Equal(ids.AssetId, entry.AssetId);
        // The new shell holds exactly one submodel reference, the one made from the default
        // template, and the first key's value is that submodel's id.
        var defaultRef = (string)Assert.Single((await basyx.GetAasByIdAsync(ids.AasId))["submodels"])["keys"][0]["value"];
        Assert.Equal(("Nameplate", "Instance"), ((string)(await basyx.GetSubmodelAsync(defaultRef))["idShort"], (string)(await basyx.GetSubmodelAsync(defaultRef))["kind"]));

        // A shell created straight through Basyx with a derivedFrom key naming the first shell is
        // what GetDerivedFromAsync must find.
        await basyx.CreateAasAsync(new { id = "urn:test:derived", idShort = "Derived", derivedFrom = new { keys = new[] { new { type = "AssetAdministrationShell", value = ids.AasId } } } });
        Assert.Equal("urn:test:derived", Assert.Single(await mnestix.GetDerivedFromAsync(ids.AasId)).AasId);

        // Built from the server's own custom submodels, so the name-to-id map holds ids the server
        // knows.
        var manager = new SubmodelManager(await mnestix.GetAllCustomSubmodelsAsync());
        var templateB = manager.GetTemplateNameToIdMap()["TemplateB"];
        // Ids go into the path Base64Url-encoded.
        Assert.Equal("TemplateB", (string)JObject.Parse(await mnestix.GetCustomSubmodelAsync(Base64Url(templateB)))["idShort"]);

        // Only length and description are supplied and width is left out, so the Width element
        // should keep its template default.
        var product = new Product { Submodels = { ["Mechanics"] = new Submodel { Items = { ["length"] = new SubmodelItem { Name = "Length", RawValue = "100" }, ["description"] = new SubmodelItem { Name = "Description", RawValue = "Stahl" } } } } };
        var response = await mnestix.AddDataToAasAsync(Base64Url(ids.AasId), new AddDataToAasRequest
        {
            Language = "de",
            CustomTemplateIds = [manager.GetTemplateNameToIdMap()["TemplateA"], "urn:test:unknown"],
            Data = NestedDataBuilder.BuildNestedData(product),
        });

        // One result per requested template id, in request order: TemplateA succeeds, and the
        // unknown id fails without failing the whole request.
        Assert.Equal([true, false], response.Results.Select(r => r.Success));
        var filled = await basyx.GetSubmodelAsync(response.Results[0].GeneratedSubmodelId);
        Assert.Equal("100", (string)filled["submodelElements"][0]["value"]);
        // With the TemplateA mappings Length:0, Width:0 and Description, Width had no data and
        // stays at its default "0".
        Assert.Equal("0", (string)filled["submodelElements"][1]["value"]);
        // Because Language is "de", the description becomes a language-tagged text list rather
        // than a plain string.
        Assert.Equal("""[{"language":"de","text":"Stahl"}]""", filled["submodelElements"][2]["value"].ToString(Formatting.None));
        // The default submodel plus the one generated from TemplateA gives 2; the failed unknown
        // template added nothing.
        Assert.Equal(2, (await basyx.GetAasByIdAsync(ids.AasId))["submodels"].Count());
    }

    [Fact]
    public async Task MnestixApiClient_ReportsTheServersDetail()
    {
        var wrongKey = await Assert.ThrowsAsync<HttpRequestException>(() => standIn.Mnestix("wrong").GetAasListEntriesAsync());
        Assert.Equal("Error 401 on /api/AasList: Missing or wrong X-API-KEY header.", wrongKey.Message);

        var tooFew = await Assert.ThrowsAsync<HttpRequestException>(() => standIn.Mnestix().GenerateSubmodelIdsAsync(0));
        Assert.Equal("Error 400 on /api/IdGenerator/submodelIds/0: The count must be at least 1.", tooFew.Message);

        // Only the exception type is checked here, not its message.
        await Assert.ThrowsAsync<HttpRequestException>(() => standIn.Mnestix().AddDataToAasAsync(Base64Url("urn:test:none"), new AddDataToAasRequest()));
    }

    [Fact]
    public async Task BasyxApiClient_CreatesReadsUpdatesAndDeletesShellsSubmodelsAndAssetLinks()
    {
        var basyx = standIn.Basyx();
        // Their standard Base64 forms hold a '/', which the repository's Base64Url path ids never do.
        const string aasId = "https://example.com/shells?id=1";
        const string submodelId = "https://example.com/submodels?id=1";
        var reference = new { type = "ModelReference", keys = new[] { new { type = "Submodel", value = submodelId } } };

        Assert.Equal(submodelId, (await basyx.CreateSubmodelAsync(new { id = submodelId, idShort = "First" })).Id);
        Assert.Equal(aasId, (await basyx.CreateAasAsync(new { id = aasId, idShort = "One", submodels = new[] { reference } })).Id);
        // An update answers with no body, which reads back as a JSON null token.
        Assert.Equal(JTokenType.Null, (await basyx.UpdateSubmodelAsync(submodelId, new { id = submodelId, idShort = "Renamed" })).Type);
        Assert.Equal("Renamed", (string)(await basyx.GetSubmodelAsync(submodelId))["idShort"]);
        await basyx.UpdateAasAsync(aasId, new { id = aasId, idShort = "Uno", submodels = new[] { reference } });
        Assert.Equal("Uno", (string)(await basyx.GetAasByIdAsync(aasId))["idShort"]);
        Assert.Contains((await basyx.GetAllAasAsync())["result"], s => (string)s["id"] == aasId);

        await basyx.PostAllAssetLinksByIdAsync(aasId, [new { name = "serialNumber", value = "SN-1" }]);
        Assert.Equal("SN-1", (string)(await basyx.GetAllAssetLinksByIdAsync(aasId))[0]["value"]);
        // Looking up the asset link value SN-1 returns exactly the one shell that carries it.
        Assert.Equal([aasId], (await basyx.GetAllAssetAdministrationShellIdsByAssetLinkAsync(["SN-1"], "1"))["result"].Values<string>());
        // An unmatched value gives an empty result list, not an error.
        Assert.Empty((await basyx.GetAllAssetAdministrationShellIdsByAssetLinkAsync(["SN-2"]))["result"]);
        await basyx.DeleteAllAssetLinksByIdAsync(aasId);
        await Assert.ThrowsAsync<HttpRequestException>(() => basyx.GetAllAssetLinksByIdAsync(aasId));
        Assert.NotEmpty((await basyx.GetDescriptionAsync())["profiles"]);

        // Deleting the shell with its submodels removes the referenced submodel too, so both reads
        // below throw.
        await basyx.DeleteAasWithSubmodelsAsync(aasId);
        await Assert.ThrowsAsync<HttpRequestException>(() => basyx.GetAasByIdAsync(aasId));
        await Assert.ThrowsAsync<HttpRequestException>(() => basyx.GetSubmodelAsync(submodelId));

        await basyx.CreateAasAsync(new { id = "urn:test:aas:2" });
        await basyx.CreateSubmodelAsync(new { id = "urn:test:sm:2" });
        await basyx.DeleteAasAsync("urn:test:aas:2");
        await basyx.DeleteSubmodelAsync("urn:test:sm:2");
        Assert.DoesNotContain((await basyx.GetAllAasAsync())["result"], s => (string)s["id"] == "urn:test:aas:2");
        // A second delete of the same submodel throws because it is already gone.
        await Assert.ThrowsAsync<HttpRequestException>(() => basyx.DeleteSubmodelAsync("urn:test:sm:2"));
    }
}
