using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient;

/// <summary>
/// Provides methods to interact with a Basyx API, including fetching and managing Asset Administration Shells (AAS) and submodels.
/// </summary>
public class BasyxApiClient : IBasyxApiClient
{
    /// <summary>
    /// One HttpClient per instance; the string-URL constructor creates it and nothing here disposes
    /// it.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly string _apiKey;

    public BasyxApiClient(string baseUrl, string apiKey)
    {
        // The key is checked before the URL, so with both blank the error names apiKey.
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            throw new ArgumentException("API key must not be null or whitespace.", nameof(apiKey));
        }

        _apiKey = apiKey;

        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            throw new ArgumentException("Base URL must not be null or whitespace.", nameof(baseUrl));
        }

        // new Uri throws UriFormatException when baseUrl is not absolute, so a bad URL fails here
        // rather than on the first call.
        _httpClient = new HttpClient { BaseAddress = new Uri(baseUrl) };
    }

    /// <summary>
    /// The caller owns this HttpClient and its BaseAddress; the relative paths below need that
    /// address set.
    /// </summary>
    public BasyxApiClient(HttpClient httpClient, string apiKey)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));

        if (string.IsNullOrWhiteSpace(apiKey))
        {
            throw new ArgumentException("API key must not be null or whitespace.", nameof(apiKey));
        }

        _apiKey = apiKey;
    }

    /// <summary>
    /// Retrieves all Asset Administration Shells (AAS) using a GET request.
    /// </summary>
    /// <returns>The JSON response as a JToken.</returns>
    public async Task<JToken> GetAllAasAsync()
    {
        var url = "/repo/shells";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponseJToken(response, url);
    }

    /// <summary>
    /// Retrieves a specific Asset Administration Shell (AAS) by its ID using a GET request.
    /// </summary>
    /// <param name="aasId">The ID of the AAS to retrieve.</param>
    /// <returns>The JSON response as a JToken.</returns>
    public async Task<JToken> GetAasByIdAsync(string aasId)
    {
        // A null aasId throws ArgumentNullException from GetBytes.
        var encodedAasId = EncodeId(aasId);
        var url = $"/repo/shells/{encodedAasId}";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponseJToken(response, url);
    }

    /// <summary>
    /// Creates a new Asset Administration Shell (AAS) using a POST request.
    /// </summary>
    /// <param name="aasData">The AAS descriptor object to send.</param>
    /// <returns>The created AAS as an AssetAdministrationShell object.</returns>
    public async Task<Models.AssetAdministrationShell?> CreateAasAsync(object aasData)
    {
        var url = "/repo/shells";
        // Request bodies are written with Newtonsoft.Json while HandleResponse reads with
        // System.Text.Json, so attributes on the model types only affect the direction whose
        // serializer they belong to.
        var content = new StringContent(JsonConvert.SerializeObject(aasData), Encoding.UTF8, "application/json");
        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        // The return can be null when the server answers with an explicit zero Content-Length.
        return await this.HandleResponse<Models.AssetAdministrationShell>(response, url);
    }

    /// <summary>
    /// Updates an existing Asset Administration Shell (AAS) using a PUT request.
    /// </summary>
    /// <param name="aasId">The ID of the AAS to update.</param>
    /// <param name="aasData">The AAS descriptor object to send.</param>
    /// <returns>The JSON response as a JToken.</returns>
    public async Task<JToken> UpdateAasAsync(string aasId, object aasData)
    {
        var encodedAasId = EncodeId(aasId);
        var url = $"/repo/shells/{encodedAasId}";
        var content = new StringContent(JsonConvert.SerializeObject(aasData), Encoding.UTF8, "application/json");
        using var request = new HttpRequestMessage(HttpMethod.Put, url) { Content = content };
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponseJToken(response, url);
    }

    /// <summary>
    /// Deletes an existing Asset Administration Shell (AAS) using a DELETE request.
    /// </summary>
    /// <param name="aasId">The ID of the AAS to delete.</param>
    /// <returns>The JSON response as a JToken.</returns>
    public async Task<JToken> DeleteAasAsync(string aasId)
    {
        var encodedAasId = EncodeId(aasId);
        var url = $"/repo/shells/{encodedAasId}";
        using var request = new HttpRequestMessage(HttpMethod.Delete, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponseJToken(response, url);
    }

    /// <summary>
    /// Retrieves a submodel by its ID using a GET request.
    /// </summary>
    /// <param name="submodelId">The ID of the submodel to retrieve.</param>
    /// <returns>The JSON response as a JToken.</returns>
    public async Task<JToken> GetSubmodelAsync(string submodelId)
    {
        var url = $"/repo/submodels/{EncodeId(submodelId)}";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponseJToken(response, url);
    }

    /// <summary>
    /// Creates a new submodel using a POST request.
    /// </summary>
    /// <param name="submodelData">The submodel object data to create.</param>
    /// <returns>The created submodel data.</returns>
    public async Task<Models.SubmodelDescriptor> CreateSubmodelAsync(object submodelData)
    {
        var url = "/repo/submodels";
        var content = new StringContent(JsonConvert.SerializeObject(submodelData), Encoding.UTF8, "application/json");
        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await this.HandleResponse<Models.SubmodelDescriptor>(response, url);
    }

    /// <summary>
    /// Updates an existing submodel using a PUT request.
    /// </summary>
    /// <param name="submodelId">The ID of the submodel to update.</param>
    /// <param name="submodelData">The submodel data to send.</param>
    /// <returns>The JSON response as a JToken.</returns>
    public async Task<JToken?> UpdateSubmodelAsync(string submodelId, object submodelData)
    {
        var encodedSubmodelId = EncodeId(submodelId);
        var url = $"/repo/submodels/{encodedSubmodelId}";
        var content = new StringContent(JsonConvert.SerializeObject(submodelData), Encoding.UTF8, "application/json");
        using var request = new HttpRequestMessage(HttpMethod.Put, url) { Content = content };
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponseJToken(response, url);
    }

    /// <summary>
    /// Deletes an existing submodel using a DELETE request.
    /// </summary>
    /// <param name="submodelId">The ID of the submodel to delete.</param>
    /// <returns>The JSON response as a JToken.</returns>
    public async Task<JToken?> DeleteSubmodelAsync(string submodelId)
    {
        var url = $"/repo/submodels/{EncodeId(submodelId)}";
        using var request = new HttpRequestMessage(HttpMethod.Delete, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponseJToken(response, url);
    }

    /// <summary>
    /// Deletes an Asset Administration Shell (AAS) and all its associated submodels.
    /// </summary>
    /// <param name="aasId">The ID of the AAS to delete.</param>
    /// <returns>The JSON response of the final delete request as a JToken.</returns>
    public async Task<JToken?> DeleteAasWithSubmodelsAsync(string aasId)
    {
        // This url is used for both the GET and the final DELETE.
        var url = $"/repo/shells/{EncodeId(aasId)}";
        using var requestAas = new HttpRequestMessage(HttpMethod.Get, url);

        AddApiKeyHeader(requestAas, _apiKey);
        var response = await _httpClient.SendAsync(requestAas);
        
        // HandleResponseJToken throws on any failure status, so this branch ends the method with
        // that exception before anything is deleted.
        if (!response.IsSuccessStatusCode)
        {
            return await HandleResponseJToken(response, url);
        }
        
        var aas = await HandleResponseJToken(response, url);

        // A shell without a "submodels" array skips straight to deleting the shell itself.
        if (aas["submodels"] is JArray submodels)
        {
            foreach (var submodelRef in submodels)
            {
                var keys = submodelRef["keys"] as JArray;

                // Only the first key of each reference is used as the submodel id; references with
                // no keys or an empty value are skipped.
                if (keys is not null && keys.Count > 0)
                {
                    var submodelId = keys[0]?["value"]?.ToString();
                    if (!string.IsNullOrEmpty(submodelId))
                    {
                        // The id read from the shell is encoded the same way DeleteSubmodelAsync
                        // encodes it.
                        var delUrl = $"/repo/submodels/{EncodeId(submodelId)}";
                        using (var delRequest = new HttpRequestMessage(HttpMethod.Delete, delUrl))
                        {
                            AddApiKeyHeader(delRequest, _apiKey);
                            var delResponse = await _httpClient.SendAsync(delRequest);
                            // The first failed submodel delete throws through HandleResponseJToken
                            // and stops the loop, leaving the shell and any submodels not yet
                            // reached in place, while earlier ones are already gone.
                            if (!delResponse.IsSuccessStatusCode)
                            {
                                return await HandleResponseJToken(delResponse, delUrl);
                            }
                        }
                    }
                }
            }
        }
        
        // The shell is deleted only after every referenced submodel delete succeeded.
        using var delAasRequest = new HttpRequestMessage(HttpMethod.Delete, url);
        AddApiKeyHeader(delAasRequest, _apiKey);
        var delAasResponse = await _httpClient.SendAsync(delAasRequest);
        return await HandleResponseJToken(delAasResponse, url);
    }

    /// <summary>
    /// Retrieves all asset links for a given AAS ID.
    /// </summary>
    /// <param name="aasIdentifier">The AAS ID whose asset links are to be retrieved.</param>
    /// <returns>A JToken containing the list of asset links.</returns>
    public async Task<JToken> GetAllAssetLinksByIdAsync(string aasIdentifier)
    {
        var url = $"/repo/lookup/shells/{EncodeId(aasIdentifier)}";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponseJToken(response, url);
    }

    /// <summary>
    /// Posts (adds) asset links for a given AAS ID.
    /// </summary>
    /// <param name="aasIdentifier">The AAS ID to which the asset links will be added.</param>
    /// <param name="assetIdentifiers">The list of asset identifiers to add.</param>
    /// <returns>A JToken containing the result of the operation.</returns>
    public async Task<JToken> PostAllAssetLinksByIdAsync(string aasIdentifier, List<object> assetIdentifiers)
    {
        var url = $"/repo/lookup/shells/{EncodeId(aasIdentifier)}";
        var content = new StringContent(JsonConvert.SerializeObject(assetIdentifiers), Encoding.UTF8, "application/json");
        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponseJToken(response, url);
    }

    /// <summary>
    /// Deletes all asset links for a given AAS ID.
    /// </summary>
    /// <param name="aasIdentifier">The AAS ID whose asset links are to be deleted.</param>
    public async Task DeleteAllAssetLinksByIdAsync(string aasIdentifier)
    {
        var url = $"/repo/lookup/shells/{EncodeId(aasIdentifier)}";
        using var request = new HttpRequestMessage(HttpMethod.Delete, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        // A success response body is ignored; a failure status throws through
        // HandleResponseJToken.
        if (!response.IsSuccessStatusCode)
        {
            await HandleResponseJToken(response, url);
        }
    }

    /// <summary>
    /// Retrieves a list of AAS IDs by asset links.
    /// </summary>
    /// <param name="assetIds">List of asset IDs to filter by (optional).</param>
    /// <param name="limit">Limit for pagination (optional).</param>
    /// <param name="cursor">Cursor for pagination (optional).</param>
    /// <returns>A JToken containing the list of AAS IDs.</returns>
    public async Task<JToken> GetAllAssetAdministrationShellIdsByAssetLinkAsync(List<string>? assetIds = null, string? limit = null, string? cursor = null)
    {
        var queryParams = new List<string>();
        if (assetIds != null && assetIds.Any())
        {
            // Each id becomes its own assetIds parameter, giving a repeated key such as
            // ?assetIds=a&assetIds=b, and each is escaped so "&" or "=" inside an id stays part of
            // the value.
            queryParams.AddRange(assetIds.Select(id => $"assetIds={Uri.EscapeDataString(id)}"));
        }
        if (!string.IsNullOrEmpty(limit))
        {
            queryParams.Add($"limit={Uri.EscapeDataString(limit)}");
        }
        if (!string.IsNullOrEmpty(cursor))
        {
            queryParams.Add($"cursor={Uri.EscapeDataString(cursor)}");
        }
        // With no filter, limit or cursor the URL has no "?" at all.
        var queryString = queryParams.Any() ? "?" + string.Join("&", queryParams) : string.Empty;
        var url = $"/repo/lookup/shells{queryString}";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponseJToken(response, url);
    }

    /// <summary>
    /// Retrieves the self-description of the server.
    /// </summary>
    /// <returns>A JToken containing the server description.</returns>
    public async Task<JToken> GetDescriptionAsync()
    {
        var url = $"/repo/description";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        AddApiKeyHeader(request, _apiKey);
        var response = await _httpClient.SendAsync(request);
        return await HandleResponseJToken(response, url);
    }

    /// <summary>
    /// Handles the HTTP response, throwing an exception if the response is not successful.
    /// </summary>
    /// <param name="response">The HTTP response message.</param>
    /// <param name="url">The endpoint URL used.</param>
    private async Task<T?> HandleResponse<T>(HttpResponseMessage response, string url)
    {
        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync();
            var fullUrl = _httpClient.BaseAddress != null ? new Uri(_httpClient.BaseAddress, url).ToString() : url;
            throw new HttpRequestException($"Error on {fullUrl}: {(int)response.StatusCode} {response.ReasonPhrase} - {content}");
        }

        // Only an explicit Content-Length of 0 counts as empty; a missing header gives null, which
        // is not 0, so an empty chunked body still reaches the JSON reader and fails there.
        if (response.Content.Headers.ContentLength == 0)
        {
            return default;
        }
        
        return await response.Content.ReadFromJsonAsync<T>();
    }

    /// <summary>
    /// Handles the HTTP response and returns the JToken content, throwing an exception if the response is not successful.
    /// Returns JValue.CreateNull() if the response has no content.
    /// </summary>
    /// <param name="response">The HTTP response message.</param>
    /// <param name="url">The endpoint URL used.</param>
    private async Task<JToken> HandleResponseJToken(HttpResponseMessage response, string url)
    {
        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync();
            var fullUrl = _httpClient.BaseAddress != null ? new Uri(_httpClient.BaseAddress, url).ToString() : url;
            throw new HttpRequestException($"Error on {fullUrl}: {(int)response.StatusCode} {response.ReasonPhrase} - {content}");
        }

        if (response.Content.Headers.ContentLength == 0)
        {
            // An empty body comes back as a JSON null token instead of null, so callers of the
            // JToken methods never get a null reference on success.
            return JValue.CreateNull();
        }

        var stringContent = await response.Content.ReadAsStringAsync();
        // JToken.Parse throws JsonReaderException on a non-JSON success body, such as plain text.
        return JToken.Parse(stringContent);
    }


    /// <summary>
    /// Encodes an id for a path segment the way the repository expects: Base64Url of its UTF-8
    /// bytes without padding, so no "/", "+" or "=" reaches the path.
    /// </summary>
    private static string EncodeId(string id)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(id)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    /// <summary>
    /// Adds the API key header to the request using the X-API-KEY custom header.
    /// </summary>
    /// <param name="request">The HTTP request message.</param>
    /// <param name="apiKey">The API key to add.</param>
    private void AddApiKeyHeader(HttpRequestMessage request, string apiKey)
    {
        // The constructors already refuse a blank key, so this check always passes for keys stored
        // by them.
        if (!string.IsNullOrWhiteSpace(apiKey))
        {
            request.Headers.Add("X-API-KEY", apiKey);
        }
    }
}
