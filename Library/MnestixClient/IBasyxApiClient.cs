/*
 * Asynchronous operations on an AAS repository and a submodel repository, keyed by string ids,
 * plus one composite call that deletes a shell together with its submodels. The create calls take
 * an untyped object payload and return typed models; the other calls return raw Json.NET tokens.
 */
using Newtonsoft.Json.Linq;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient
{
    public interface IBasyxApiClient
    {
        // AAS Repository operations
        Task<JToken> GetAllAasAsync();
        Task<JToken> GetAasByIdAsync(string aasId);
        Task<AssetAdministrationShell> CreateAasAsync(object aasData);
        Task<JToken> UpdateAasAsync(string aasId, object aasData);
        Task<JToken> DeleteAasAsync(string aasId);

        // Submodel Repository operations
        Task<JToken> GetSubmodelAsync(string submodelId);
        Task<SubmodelDescriptor> CreateSubmodelAsync(object submodelData);
        Task<JToken> UpdateSubmodelAsync(string submodelId, object submodelData);
        Task<JToken> DeleteSubmodelAsync(string submodelId);

        // Composite operations
        Task<JToken> DeleteAasWithSubmodelsAsync(string aasId);
    }
}
