using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.TemplateManagement;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DppGeneration
{
    /// <summary>
    /// Defines the methods for ingesting a single product's data (AAS + submodels) into Mnestix.
    /// </summary>
    public interface IProductDataIngestionLogic
    {
        /// <summary>
        /// Ingests a single product and its submodels into the BaSyx/Mnestix environment in three phases:
        ///   Pre-submodels: Update existing or create new AAS
        ///   Submodels: Computes paths, memorizes submodel IDs and upserts submodels
        ///   Finish: Attach submodels to product AAS, push the product AAS, and update the product's Qr-Code and Type
        /// </summary>
        /// <param name="product">The product containing all submodel information.</param>
        /// <param name="apiClient">Client for Mnestix API calls.</param>
        /// <param name="basyxClient">Client for BaSyx API calls.</param>
        /// <param name="submodelManager">Manager that handles custom submodel to JSON conversion.</param>
        /// <returns>The newly created or updated AAS identifier, or null/none if no update was needed.</returns>
        Task<(string? newOrUpdatedAasId, AddDataToAasResponse response)> IngestProductAsync(
            Product product,
            IMnestixApiClient apiClient,
            IBasyxApiClient basyxClient,
            SubmodelManager submodelManager
        );
    }
}
