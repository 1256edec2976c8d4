/*
 * Wraps a Mnestix HTTP API. Each public method builds a relative URL under /api, sends one request
 * with the X-API-KEY header through the shared HttpClient, and turns the reply into a typed model,
 * a raw string or bytes. Failure handling is shared: any non-success status goes to
 * CreateException, so every call throws HttpRequestException rather than returning an error value.
 * The models carry System.Text.Json attribute names, which match JsonContent.Create and
 * ReadFromJsonAsync used for bodies.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient;

/// <summary>
/// Client for interacting with the Mnestix API.
/// </summary>
public class MnestixApiClient : IMnestixApiClient
{
    /// <summary>
    /// Every request goes through this one client, so its BaseAddress must be set; a relative URL
    /// like /api/AasList cannot be sent without one.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Both constructors reject a blank key, so every request carries the header.
    /// </summary>
    private readonly string _apiKey;

    public MnestixApiClient(string baseUrl, string apiKey)
    {
        // The key is validated before the URL, so if both are blank the apiKey error is the one
        // thrown.
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            throw new ArgumentException("Api Key must not be null or whitespace.", nameof(apiKey));
        }

        _apiKey = apiKey;

        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            throw new ArgumentException("Base URL must not be null or whitespace.", nameof(baseUrl));
        }
        
        // new Uri requires an absolute URL here; a relative string such as "/api" throws
        // UriFormatException.
        _httpClient = new HttpClient { BaseAddress = new Uri(baseUrl) };
    }

    public MnestixApiClient(HttpClient httpClient, string apiKey)
    {
        // The key is checked before the client, so with both invalid the ArgumentException for
        // apiKey is thrown, not ArgumentNullException.
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            throw new ArgumentException("Api Key must not be null or whitespace.", nameof(apiKey));
        }
        _apiKey = apiKey;
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    /// <summary>
    /// Creates an AAS for the provided asset id short.
    /// There have to be all the necessary submodel templates on the Mnestix instance.
    /// </summary>
    public async Task<CreateAasResponse> CreateAasAsync(string assetIdShort)
    {
        // assetIdShort is placed in the path as given, so it must already be path-safe; unlike
        // GenerateAasIdsAsync, nothing is escaped here.
        var url = $"/api/AasCreator/{assetIdShort}";
        using var request = new HttpRequestMessage(HttpMethod.Post, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponse<CreateAasResponse>(response, url);
    }

    /// <summary>
    /// Get list of AAS containing all AAS ids and asset short ids
    /// </summary>
    public async Task<List<AasListEntry>> GetAasListEntriesAsync()
    {
        var url = "/api/AasList";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponse<List<AasListEntry>>(response, url);
    }

    /// <summary>
    /// Gets all AAS Shells and Submodels that are derived from the specified AAS
    /// </summary>
    public async Task<List<Aas>> GetDerivedFromAsync(string aasId)
    {
        // The id is escaped as a query value, e.g. "urn:a b" becomes "urn%3Aa%20b".
        var url = $"/api/AasRelationship/GetDerivedFrom?aasId={Uri.EscapeDataString(aasId)}";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponse<List<Aas>>(response, url);
    }
    
    /// <summary>
    /// Gets all custom submodels as json.
    /// </summary>
    public async Task<string> GetAllCustomSubmodelsAsync()
    {
        var url = "/api/CustomTemplates";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        // The body is returned unparsed, so the caller receives the server's JSON text unchanged.
        return await HandleRawStringResponse(response, url);
    }
    
    /// <summary>
    /// Gets a custom submodel as json.
    /// Needs the base64Url-encoded submodel id.
    /// </summary>
    public async Task<string> GetCustomSubmodelAsync(string base64EncodedCustomTemplateId)
    {
        // The id is inserted without further encoding; it must already be base64Url, whose
        // characters are path-safe.
        var url = $"/api/CustomTemplates/{base64EncodedCustomTemplateId}";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleRawStringResponse(response, url);
    }

    /// <summary>
    /// Adds data to an AAS for a specific submodel template.
    /// </summary>
    public async Task<AddDataToAasResponse> AddDataToAasAsync(
        string base64EncodedAasId,
        AddDataToAasRequest requestBody)
    {
        // As with custom templates, the AAS id must already be base64Url-encoded by the caller.
        var url = $"/api/DataIngest/{base64EncodedAasId}";
        
        // JsonContent.Create serializes with System.Text.Json, so the server receives the
        // JsonPropertyName names on AddDataToAasRequest: language, customTemplateIds and data.
        using var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = JsonContent.Create(requestBody)
        };

        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponse<AddDataToAasResponse>(response, url);
    }

    /// <summary>
    /// Adds a default submodel template to the Mnestix instance.
    /// </summary>
    public async Task<byte[]> AddDefaultSubmodelTemplateAsync(object defaultSubmodelTemplate)
    {
        var url = "/api/DefaultTemplates";
        using var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = JsonContent.Create(defaultSubmodelTemplate)
        };
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        // The reply is read as raw bytes rather than JSON, so this method calls CreateException
        // itself instead of going through HandleResponse.
        if (!response.IsSuccessStatusCode)
        {
            throw await CreateException(response, url);
        }
        return await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>
    /// Generates asset and AAS IDs for an asset short ID.
    /// </summary>
    public async Task<AasIds> GenerateAasIdsAsync(string assetIdShort)
    {
        // Escaping keeps the short id one path segment, e.g. "a/b" is sent as "a%2Fb".
        var url = $"/api/IdGenerator/aasIds/{Uri.EscapeDataString(assetIdShort)}";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponse<AasIds>(response, url);
    }
    
    /// <summary>
    /// Generates asset and AAS IDs for a random asset short ID.
    /// </summary>
    public async Task<AasIds> GenerateAasIdsAsync()
    {
        var url = "/api/IdGenerator/aasIds";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponse<AasIds>(response, url);
    }

    /// <summary>
    /// Generates the given number of submodel IDs.
    /// </summary>
    public async Task<List<string>> GenerateSubmodelIdsAsync(int count)
    {
        // count goes straight into the path, e.g. 3 gives /api/IdGenerator/submodelIds/3.
        var url = $"/api/IdGenerator/submodelIds/{count}";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponse<List<string>>(response, url);
    }

    private void AddApiKeyHeader(HttpRequestMessage request, string apiKey)
    {
        if (!string.IsNullOrWhiteSpace(_apiKey))
        {
            request.Headers.Add("X-API-KEY", _apiKey);
        }
    }

    private async Task<T?> HandleResponse<T>(HttpResponseMessage response, string url)
    {
        // Non-success statuses never reach deserialization; CreateException turns the body into
        // the thrown message.
        if (!response.IsSuccessStatusCode)
        {
            throw await CreateException(response, url);
        }
        try
        { 
            // ReadFromJsonAsync uses System.Text.Json web defaults, so names match
            // case-insensitively; a JSON null body comes back as null to the caller.
            return await response.Content.ReadFromJsonAsync<T>();
        }
        catch (Exception)
        {
            throw;
        }
    }

    private async Task<string> HandleRawStringResponse(HttpResponseMessage response, string url)
    {
        if (!response.IsSuccessStatusCode)
        {
            throw await CreateException(response, url);
        }
        return await response.Content.ReadAsStringAsync();
    }

    private async Task<Exception> CreateException(HttpResponseMessage response, string url)
    {
        // The numeric code, e.g. 404, is reported rather than the reason phrase.
        var statusCode = (int)response.StatusCode;
        var content = await response.Content.ReadAsStringAsync();
        try
        {
            // When the body parses as a ProblemDetails with a non-null Detail, only that detail is
            // reported, e.g. "Error 400 on /api/DataIngest/abc: template missing".
            var problem = JsonSerializer.Deserialize<ProblemDetails>(content);
            if (problem?.Detail != null)
            {
                return new HttpRequestException($"Error {statusCode} on {url}: {problem.Detail}");
            }
        }
        catch
        {
            // ignore, fallback to raw content
        }

        // Non-JSON bodies, parse failures and a missing Detail all fall back to the full raw body;
        // the url stays relative, without the base address.
        return new HttpRequestException($"Error {statusCode} on {url}: {content}");
    }
}
