using System.Net.Http.Headers;
using System.Net.Http.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient
{
    /// <summary>
    /// Interface for Mnestix API client operations, like generating IDs and uploading AAS + submodels.
    /// </summary>
    public interface IMnestixApiClient
    {
        /// <summary>
        /// Create a new AAS with the given ID (assetIdShort) and post it to the Mnestix service.
        /// </summary>
        /// <param name="assetIdShort">The unique identifier for the product's shell.</param>
        /// <returns>CreateAasResponse containing success status, ID, and shortId.</returns>
        Task<CreateAasResponse> CreateAasAsync(string assetIdShort);

        /// <summary>
        /// Retrieves a list of AAS entries from the Mnestix service.
        /// </summary>
        /// <returns>A list of AAS entries.</returns>
        Task<List<AasListEntry>> GetAasListEntriesAsync();

        /// <summary>
        /// Retrieves the AAS entries they are derived from
        /// </summary>
        /// <param name="aasId">The AAS ID to get the derived from AAS for</param>
        /// <returns>A list of derived-from AAS entries.</returns>
        Task<List<Aas>?> GetDerivedFromAsync(string aasId);

        /// <summary>
        /// Retrieves all custom submodels from the Mnestix service.
        /// </summary>
        /// <returns>A JSON string of the custom submodels.</returns>
        Task<string> GetAllCustomSubmodelsAsync();

        /// <summary>
        /// Retrieves a custom submodel from the Mnestix service.
        /// </summary>
        /// <param name="base64EncodedCustomTemplateId">The base64-encoded submodel template id</param>
        /// <returns>A JSON string of the custom submodel template.</returns>
        Task<string> GetCustomSubmodelAsync(string base64EncodedCustomTemplateId);

        /// <summary>
        /// Upload a single submodel to Mnestix and maps the submodel contents.
        /// </summary>
        /// <param name="base64EncodedAasId">base64-encoded AAS id, ensure to encode this beforehand</param>
        /// <param name="requestBody">The complete JSON data for the submodel.</param>
        Task<AddDataToAasResponse> AddDataToAasAsync(
            string base64EncodedAasId,
            AddDataToAasRequest requestBody
        );

        /// <summary>
        /// Returns the raw response bytes without parsing them.
        /// </summary>
        Task<byte[]> AddDefaultSubmodelTemplateAsync(object defaultSubmodelTemplate);

        /// <summary>
        /// Generate a unique shell ID via the Mnestix route /api/shell-ids/generate.
        /// </summary>
        /// <returns>AasIds object containing assetIdShort and readerExportFormatAasId.</returns>
        Task<AasIds> GenerateAasIdsAsync(string assetIdShort);

        /// <summary>
        /// Generate a new pair of AAS IDs with an auto-generated assetIdShort.
        /// </summary>
        /// <returns>AasIds object containing assetIdShort and readerExportFormatAasId.</returns>
        Task<AasIds> GenerateAasIdsAsync();

        /// <summary>
        /// Calls /api/shell-ids/generate to retrieve unique IDs for submodels
        /// </summary>
        /// <returns>A list of submodel ids to use in generated templates</returns>
        Task<List<string>> GenerateSubmodelIdsAsync(int count);
    }
}
