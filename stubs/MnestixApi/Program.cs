/*
 * Stand-in for the Mnestix API server and the BaSyx AAS repository it proxies under /repo, which
 * are not available here. It answers the routes that MnestixApiClient and BasyxApiClient call and
 * keeps everything in memory while it runs. Every request must carry the configured X-API-KEY;
 * errors are answered as ProblemDetails. Ids in paths are Base64Url of the id, as the repository
 * expects, so a raw or standard Base64 id is not found. The custom templates come from the file
 * named by TemplatesFile.
 * Start: dotnet run --project stubs/MnestixApi -- --urls http://127.0.0.1:5080
 */
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var apiKey = app.Configuration["ApiKey"];
var templates = JsonNode.Parse(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, app.Configuration["TemplatesFile"]!)))!.AsArray();
var shells = new Dictionary<string, JsonObject>();
var submodels = new Dictionary<string, JsonObject>();
var assetLinks = new Dictionary<string, JsonArray>();
var defaultTemplates = new List<JsonObject>();
var gate = new SemaphoreSlim(1);

// Errors the framework answers without a body, such as a body that is not JSON, get one too.
app.UseStatusCodePages(context => Problem(context.HttpContext.Response.StatusCode,
    ReasonPhrases.GetReasonPhrase(context.HttpContext.Response.StatusCode), "The request could not be handled.").ExecuteAsync(context.HttpContext));

// One request at a time, so the in-memory store needs no further locking.
app.Use(async (context, next) =>
{
    if (context.Request.Headers["X-API-KEY"] != apiKey)
    {
        await Problem(401, "Unauthorized", "Missing or wrong X-API-KEY header.").ExecuteAsync(context);
        return;
    }
    await gate.WaitAsync();
    try { await next(); }
    finally { gate.Release(); }
});

// Mnestix API

app.MapGet("/api/IdGenerator/aasIds", () => AasIds("asset" + Guid.NewGuid().ToString("N")));
app.MapGet("/api/IdGenerator/aasIds/{assetIdShort}", (string assetIdShort) => AasIds(assetIdShort));
app.MapGet("/api/IdGenerator/submodelIds/{count:int}", (int count) => count < 1
    ? Problem(400, "Bad Request", "The count must be at least 1.")
    : Results.Ok(Enumerable.Range(0, count).Select(_ => NewId("submodel")).ToList()));

app.MapPost("/api/AasCreator/{assetIdShort}", (string assetIdShort) =>
{
    var id = AasId(assetIdShort);
    if (shells.ContainsKey(id))
        return Problem(409, "Conflict", $"The AAS '{id}' already exists.");

    var shell = new JsonObject
    {
        ["modelType"] = "AssetAdministrationShell",
        ["id"] = id,
        ["idShort"] = assetIdShort,
        ["assetInformation"] = new JsonObject { ["assetKind"] = "Instance", ["globalAssetId"] = AssetId(assetIdShort) },
        ["submodels"] = new JsonArray(),
    };
    foreach (var template in defaultTemplates)
        AddInstance(shell, template);
    shells[id] = shell;
    return Results.Ok(new { success = true, id, shortId = assetIdShort });
});

app.MapGet("/api/AasList", () => shells.Values.Select(shell => new
{
    aasId = (string?)shell["id"],
    assetId = (string?)shell["assetInformation"]?["globalAssetId"],
    thumbnailUrl = (string?)shell["assetInformation"]?["defaultThumbnail"]?["path"],
}).ToList());

app.MapGet("/api/AasRelationship/GetDerivedFrom", (string aasId) => shells.Values
    .Where(shell => shell["derivedFrom"]?["keys"] is JsonArray keys && keys.Any(key => (string?)key?["value"] == aasId))
    .Select(shell => new { aasId = (string?)shell["id"], assetIdShort = (string?)shell["idShort"] })
    .ToList());

app.MapGet("/api/CustomTemplates", () => Results.Content(templates.ToJsonString(), "application/json"));
app.MapGet("/api/CustomTemplates/{**id}", (string id) => FindTemplate(id) is { } template
    ? Results.Json(template)
    : Problem(404, "Not Found", $"No custom template '{id}'."));

app.MapPost("/api/DataIngest/{**aasId}", (string aasId, DataIngestRequest request) =>
{
    if (Resolve(shells, aasId) is not { } key)
        return Problem(404, "Not Found", $"No AAS '{aasId}'.");

    var results = new JsonArray();
    foreach (var templateId in request.CustomTemplateIds ?? [])
    {
        if (FindTemplate(templateId) is not { } template)
        {
            results.Add(new JsonObject { ["templateId"] = templateId, ["success"] = false, ["message"] = $"No custom template '{templateId}'." });
            continue;
        }
        var instance = AddInstance(shells[key], template);
        Fill(instance, request.Data?["data"], string.IsNullOrWhiteSpace(request.Language) ? "en" : request.Language);
        results.Add(new JsonObject { ["templateId"] = templateId, ["success"] = true, ["generatedSubmodelId"] = (string?)instance["id"] });
    }
    return Results.Ok(new JsonObject { ["results"] = results });
});

app.MapPost("/api/DefaultTemplates", (JsonObject template) =>
{
    defaultTemplates.Add(template);
    return Results.Ok(template);
});

// BaSyx repository

app.MapGet("/repo/shells", () => Results.Ok(new JsonObject { ["result"] = new JsonArray(shells.Values.Select(s => (JsonNode)s.DeepClone()).ToArray()) }));
app.MapPost("/repo/shells", (JsonObject shell) => Create(shells, shell, "/repo/shells/"));
app.MapGet("/repo/shells/{**id}", (string id) => Get(shells, id));
app.MapPut("/repo/shells/{**id}", (string id, JsonObject shell) => Replace(shells, id, shell));
app.MapDelete("/repo/shells/{**id}", (string id) => Delete(shells, id));

app.MapPost("/repo/submodels", (JsonObject submodel) => Create(submodels, submodel, "/repo/submodels/"));
app.MapGet("/repo/submodels/{**id}", (string id) => Get(submodels, id));
app.MapPut("/repo/submodels/{**id}", (string id, JsonObject submodel) => Replace(submodels, id, submodel));
app.MapDelete("/repo/submodels/{**id}", (string id) => Delete(submodels, id));

// Each assetIds entry is matched as a plain string against a link's value, whereas the AAS
// discovery API expects each entry Base64Url-encoded. This stub also ignores any cursor and
// returns no paging_metadata.
app.MapGet("/repo/lookup/shells", (string[]? assetIds, int? limit) => Results.Ok(new JsonObject
{
    ["result"] = new JsonArray(assetLinks
        .Where(entry => assetIds is not { Length: > 0 } || entry.Value.Any(link => assetIds.Contains((string?)link?["value"])))
        .Select(entry => (JsonNode)entry.Key)
        .Take(limit ?? int.MaxValue)
        .ToArray()),
}));
app.MapGet("/repo/lookup/shells/{**aasId}", (string aasId) => Get(assetLinks, aasId));
app.MapPost("/repo/lookup/shells/{**aasId}", (string aasId, JsonArray links) =>
{
    if (Resolve(shells, aasId) is not { } key)
        return Problem(404, "Not Found", $"No AAS '{aasId}'.");
    assetLinks[key] = links;
    return Results.Created($"/repo/lookup/shells/{aasId}", links);
});
app.MapDelete("/repo/lookup/shells/{**aasId}", (string aasId) => Delete(assetLinks, aasId));

app.MapGet("/repo/description", () => Results.Ok(new
{
    profiles = new[]
    {
        "https://admin-shell.io/aas/API/3/0/AssetAdministrationShellRepositoryServiceSpecification/SSP-001",
        "https://admin-shell.io/aas/API/3/0/SubmodelRepositoryServiceSpecification/SSP-001",
        "https://admin-shell.io/aas/API/3/0/DiscoveryServiceSpecification/SSP-001",
    },
}));

app.Run();

// The aasId of an assetIdShort is derived from it, so AasCreator creates the shell under the id
// that the id generator gave before.
static string AasId(string assetIdShort) => "urn:stand-in:aas:" + assetIdShort;
static string AssetId(string assetIdShort) => "urn:stand-in:asset:" + assetIdShort;
static string NewId(string kind) => $"urn:stand-in:{kind}:{Guid.NewGuid():N}";

static object AasIds(string assetIdShort) => new
{
    assetId = AssetId(assetIdShort),
    assetIdShort,
    aasId = AasId(assetIdShort),
    aasIdShort = assetIdShort,
};

static IResult Problem(int status, string title, string detail) => Results.Problem(detail, statusCode: status, title: title);

// An empty body that says so with Content-Length: 0, which BasyxApiClient reads as "nothing".
static IResult Nothing() => Results.Bytes([]);

static string? Decode(string text)
{
    if (text.IndexOfAny(['+', '/']) >= 0)
        return null;
    try { return Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(text)); }
    catch (FormatException) { return null; }
}

static string? Resolve<T>(Dictionary<string, T> items, string pathId) =>
    Decode(pathId) is { } decoded && items.ContainsKey(decoded) ? decoded : null;

IResult Create(Dictionary<string, JsonObject> items, JsonObject item, string path)
{
    if (item["id"]?.GetValueKind() != System.Text.Json.JsonValueKind.String)
        return Problem(400, "Bad Request", "The body has no \"id\".");
    var id = (string)item["id"]!;
    if (items.ContainsKey(id))
        return Problem(409, "Conflict", $"'{id}' already exists.");
    items[id] = item;
    return Results.Created(path + WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(id)), item);
}

IResult Get<T>(Dictionary<string, T> items, string id) where T : JsonNode =>
    Resolve(items, id) is { } key ? Results.Json(items[key]) : Problem(404, "Not Found", $"No item '{id}'.");

IResult Replace(Dictionary<string, JsonObject> items, string id, JsonObject item)
{
    if (Resolve(items, id) is not { } key)
        return Problem(404, "Not Found", $"No item '{id}'.");
    items[key] = item;
    // Answers 200 with an empty body, whereas the AAS repository API answers a successful PUT or
    // DELETE with 204 No Content.
    return Nothing();
}

IResult Delete<T>(Dictionary<string, T> items, string id)
{
    if (Resolve(items, id) is not { } key)
        return Problem(404, "Not Found", $"No item '{id}'.");
    items.Remove(key);
    return Nothing();
}

JsonObject? FindTemplate(string id)
{
    var decoded = Decode(id);
    return templates.OfType<JsonObject>().FirstOrDefault(t => (string?)t["id"] == id || (string?)t["id"] == decoded);
}

// Stores an instance of the template under a fresh id and references it from the shell.
JsonObject AddInstance(JsonObject shell, JsonObject template)
{
    var instance = template.DeepClone().AsObject();
    instance["kind"] = "Instance";
    instance["id"] = NewId("submodel");
    submodels[(string)instance["id"]!] = instance;
    shell["submodels"] ??= new JsonArray();
    shell["submodels"]!.AsArray().Add(new JsonObject
    {
        ["type"] = "ModelReference",
        ["keys"] = new JsonArray(new JsonObject { ["type"] = "Submodel", ["value"] = (string?)instance["id"] }),
    });
    return instance;
}

// Gives each element whose SMT/MappingInfo variable is found in the data that value; the variable
// is looked up by its underscore-separated parts in the "data" entry, as NestedDataBuilder nests
// them.
static void Fill(JsonNode? node, JsonNode? data, string language)
{
    if (node is JsonArray array)
    {
        foreach (var item in array)
            Fill(item, data, language);
        return;
    }
    if (node is not JsonObject element)
        return;

    var variable = (string?)(element["qualifiers"] as JsonArray)?.FirstOrDefault(q => (string?)q?["type"] == "SMT/MappingInfo")?["value"];
    var value = variable?.Split('_', StringSplitOptions.RemoveEmptyEntries)
        .Aggregate(data, (current, part) => (current as JsonObject)?.FirstOrDefault(p => p.Key.Equals(part, StringComparison.OrdinalIgnoreCase)).Value);
    if (value is JsonValue)
    {
        element["value"] = (string?)element["modelType"] == "MultiLanguageProperty"
            ? new JsonArray(new JsonObject { ["language"] = language, ["text"] = value.ToString() })
            : value.ToString();
        return;
    }
    foreach (var property in element.Where(p => p.Key != "qualifiers").ToList())
        Fill(property.Value, data, language);
}

record DataIngestRequest(string? Language, List<string>? CustomTemplateIds, JsonNode? Data);
