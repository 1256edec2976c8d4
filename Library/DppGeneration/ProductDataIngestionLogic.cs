/*
 * Turns one product into uploaded shell content. It first makes sure the product has a shell,
 * generating ids and creating it when AasId is blank. It then fills a template instance for each
 * named submodel, builds a bill-of-material submodel under the reserved key "BOM_RESERVED" from
 * the product's direct children, and creates or updates every submodel. Finally it rebuilds the
 * shell's submodel references and thumbnail in one write. The Product object is mutated along the
 * way: AasId and each submodel's AasId are stored on it, so a later run updates rather than
 * recreates.
 */
using Newtonsoft.Json.Linq;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DataAccess;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DppGeneration.Helper;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.TemplateManagement;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.TemplateManagement.Models;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DppGeneration
{
    public class ProductDataIngestionLogic : IProductDataIngestionLogic
    {
        /// <summary>
        /// Steps must run in this order: CreateSubmodels throws without an AasId, and the bill of
        /// material must be attached before AddProductSubmodels uploads it; the second tuple
        /// element is always null.
        /// </summary>
        public async Task<(string, AddDataToAasResponse)> IngestProductAsync(Product product, IMnestixApiClient apiClient, IBasyxApiClient basyxClient, SubmodelManager submodelManager)
        {
            if (product == null)
                throw new ArgumentNullException(nameof(product));
            if (apiClient == null)
                throw new ArgumentException("apiClient is required", nameof(apiClient));

            // Generate a new AAS if the product has none yet
            if(string.IsNullOrWhiteSpace(product.AasId))
            {
                // The generated shell id is written onto the product before the shell is created,
                // so every later step sees it.
                var aasIds = await apiClient.GenerateAasIdsAsync();
                var assetDiscoveryId = aasIds.AssetIdShort;
                product.AasId = aasIds.AasId;
                await apiClient.CreateAasAsync(assetDiscoveryId);
            }
            
            // Fills templates for every submodel except the reserved bill-of-material key, whose
            // content comes from GenerateBomJson instead.
            await CreateSubmodels(product, basyxClient, submodelManager);

            // Returns null when the product has no child products, in which case no
            // bill-of-material entry is added or changed.
            var filledTemplate = NestedDataBuilder.GenerateBomJson(product);
            if (filledTemplate != null)
            {
                // An existing reserved entry keeps its AasId, so the bill of material is later
                // updated in place rather than created again.
                if (product.Submodels.TryGetValue(ConfigConstants.ReservedBomName, out var reservedSm) && reservedSm != null)
                {
                    reservedSm.FilledTemplate = filledTemplate;
                }
                else
                {
                    // A new entry has no AasId, so AddProductSubmodels will generate an id and
                    // create the submodel.
                    product.Submodels[ConfigConstants.ReservedBomName] = new Submodel
                    {
                        FilledTemplate = filledTemplate
                    };
                }
            }

            await AddProductSubmodels(basyxClient, apiClient, product);

            return (product.AasId, null);
        }

        /// <summary>
        /// Precondition: product.AasId is set and every non-reserved submodel has a Template whose
        /// name is known to the submodel manager; each resulting instance replaces any earlier
        /// FilledTemplate.
        /// </summary>
        public async Task CreateSubmodels(Product product, IBasyxApiClient basyxClient, SubmodelManager submodelManager)
        {
            if (product == null)
                throw new ArgumentNullException(nameof(product));
            if (string.IsNullOrWhiteSpace(product.AasId))
                throw new Exception($"Product {product.ID} has no AasId; cannot upload submodels.");

            //Create all
            foreach (var smKvp in product.Submodels.Where(k => string.Compare(k.Key, ConfigConstants.ReservedBomName, StringComparison.OrdinalIgnoreCase) != 0))
            {
                var sm = smKvp.Value;

                // Each item's Name becomes a variable name and its RawValue the substituted value,
                // so the names must match the template's placeholders.
                var varList = BuildVariableList(sm);
                var tplName = sm.Template.Name;
                var filledTemplate = submodelManager.CreateSubmodelInstance(tplName, varList);
                // The submodel's own Name overrides the template's idShort, so two submodels from
                // the same template can be told apart.
                SetSubmodelIdShort(filledTemplate, sm.Name);
                sm.FilledTemplate = filledTemplate;
            }
        }

        /// <summary>
        /// Keeps item order, and adds duplicate names as separate entries; how the manager resolves
        /// them is up to it.
        /// </summary>
        private List<VariableSubstitution> BuildVariableList(Submodel submodel)
        {
            var valList = new List<VariableSubstitution>();
            foreach (var smItem in submodel.Items)
            {
                var varName = smItem.Value.Name;
                var value = smItem.Value.RawValue;
                valList.Add(new VariableSubstitution
                {
                    VariableName = varName,
                    Value = value
                });
            }
            return valList;
        }

        /// <summary>
        /// Each submodel is expected to carry a FilledTemplate by now, set by CreateSubmodels or by
        /// the bill-of-material step.
        /// </summary>
        private async Task AddProductSubmodels(IBasyxApiClient basyxClient, IMnestixApiClient apiClient, Product product)
        {
            if (string.IsNullOrWhiteSpace(product.AasId))
                return;

            // The shell's "submodels" array is emptied before references are re-added, so after
            // the write the shell lists exactly this product's submodels and no stale ones.
            var aasJson = await basyxClient.GetAasByIdAsync(product.AasId);
            if (aasJson == null)
                throw new Exception($"AAS not found for product {product.ID}, AasId={product.AasId}");

            //Clear
            aasJson["submodels"]?.Replace(new JArray());

            // When no submodel has content, the loop is skipped and the shell is written with no
            // submodel references.
            if (product.Submodels.Values.Any(s => s.FilledTemplate != null))
            {
                foreach (var smKvp in product.Submodels)
                {
                    var sm = smKvp.Value;

                    JToken submodel = sm.FilledTemplate;

                    // A blank submodel AasId means it was never uploaded: one fresh id is
                    // requested, used as the JSON id and stored back on the product.
                    if (string.IsNullOrWhiteSpace(sm.AasId))
                    {
                        var submodelIds = await apiClient.GenerateSubmodelIdsAsync(1);

                        // Qualifiers are emptied and kind set to "Instance" so the upload is
                        // marked as an instance, not a template; for the bill of material this
                        // turns its "Submodel" kind and "Instance" qualifiers string into
                        // "Instance" and an empty array.
                        submodel["qualifiers"]?.Replace(new JArray());
                        ((JObject)submodel).Property("kind").Value = "Instance";
                        SetSubmodelId(submodel, submodelIds.First());

                        // A null response or blank returned id is treated as failure and stops the
                        // whole ingestion; the id is stored only once the submodel exists.
                        var createSubResp = await basyxClient.CreateSubmodelAsync(submodel);
                        if (createSubResp == null || string.IsNullOrWhiteSpace(createSubResp.Id))
                            throw new Exception($"Failed to create BOM submodel for product {product.ID}.");
                        sm.AasId = submodelIds.First();
                    }
                    else
                    {
                        // Known submodels are overwritten by id; their JSON id is reset to the
                        // stored AasId first so body and URL agree.
                        submodel["qualifiers"]?.Replace(new JArray());
                        ((JObject)submodel).Property("kind").Value = "Instance";
                        SetSubmodelId(submodel, sm.AasId);
                        var updateSubResp = await basyxClient.UpdateSubmodelAsync(sm.AasId, submodel);
                        if (updateSubResp == null)
                            throw new Exception($"Failed to create BOM submodel for product {product.ID}.");
                    }

                    // References are added in dictionary order, one per submodel, after the array
                    // was cleared above.
                    AddSubmodelReference(aasJson, sm.AasId);
                }
                
            }
            // The thumbnail is set on the same JSON object so that one update writes both the
            // references and the thumbnail.
            await SetDefaultThumbnail(aasJson, product?.ImageUrl);
            await basyxClient.UpdateAasAsync(product.AasId, aasJson);
        }

        /// <summary>
        /// Creates the "submodels" array when it is missing or not an array, then appends a
        /// ModelReference with a single Submodel key holding the id; a non-object shell is left
        /// untouched.
        /// </summary>
        private void AddSubmodelReference(JToken aasJson, string createdSubmodelId)
        {
            if (aasJson is not JObject aasObj) return;

            var submodelsToken = aasObj["submodels"];
            if (submodelsToken == null || submodelsToken.Type != JTokenType.Array)
            {
                submodelsToken = new JArray();
                aasObj["submodels"] = submodelsToken;
            }
            var submodelsArr = (JArray)submodelsToken;

            JObject modelRef = new JObject
            {
                ["type"] = "ModelReference",
                ["keys"] = new JArray
                {
                    new JObject
                    {
                        ["type"] = "Submodel",
                        ["value"] = createdSubmodelId
                    }
                }
            };
            submodelsArr.Add(modelRef);
        }

        /// <summary>
        /// Leaves the shell unchanged when the URL is blank, fails the check or has no content
        /// type; otherwise it creates assetInformation and defaultThumbnail objects as needed and
        /// overwrites only their contentType and path.
        /// </summary>
        private async Task SetDefaultThumbnail(JToken aasJson, string imageUrl)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
                return;

            var (isValid, contentType) = await ValidateImageUrlAsync(imageUrl);
            if (!isValid || string.IsNullOrWhiteSpace(contentType))
                return;

            if (aasJson is not JObject aasObj)
                return;

            var assetInfoToken = aasObj["assetInformation"];
            if (assetInfoToken == null || assetInfoToken.Type != JTokenType.Object)
            {
                assetInfoToken = new JObject();
                aasObj["assetInformation"] = assetInfoToken;
            }
            var assetInfoObj = (JObject)assetInfoToken;

            var thumbToken = assetInfoObj["defaultThumbnail"];
            if (thumbToken == null || thumbToken.Type != JTokenType.Object)
            {
                thumbToken = new JObject();
                assetInfoObj["defaultThumbnail"] = thumbToken;
            }
            var thumbObj = (JObject)thumbToken;

            thumbObj["contentType"] = contentType;
            thumbObj["path"] = imageUrl;
        }

        /// <summary>
        /// Sends a HEAD request and accepts the URL only for a success status whose media type
        /// starts with "image/": "image/png" passes, "text/html" or a relative URL returns (false,
        /// null).
        /// </summary>
        private async Task<(bool IsValid, string ContentType)> ValidateImageUrlAsync(string imageUrl)
        {
            if (!Uri.TryCreate(imageUrl, UriKind.Absolute, out var uri))
                return (false, null);

            using var httpClient = new HttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Head, uri);

            // An unreachable host or a timeout fails the check like an error status does.
            HttpResponseMessage response;
            try
            {
                response = await httpClient.SendAsync(request);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                return (false, null);
            }
            if (!response.IsSuccessStatusCode)
                return (false, null);

            var contentType = response.Content.Headers.ContentType?.MediaType;
            if (contentType != null && contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                return (true, contentType);
            }

            return (false, null);
        }

        /// <summary>
        /// Merges two dictionaries of lists without changing either input: every list is copied,
        /// and for a shared key the entries of dictA come first.
        /// </summary>
        public static Dictionary<string, List<T>> MergeDictionariesOfLists<T>(
            Dictionary<string, List<T>> dictA,
            Dictionary<string, List<T>> dictB
        )
        {
            var merged = new Dictionary<string, List<T>>();

            foreach (var kvp in dictA)
            {
                merged[kvp.Key] = new List<T>(kvp.Value);
            }

            foreach (var kvp in dictB)
            {
                // For example, A {"x":[1]} and B {"x":[2],"y":[3]} give {"x":[1,2],"y":[3]}.
                if (merged.TryGetValue(kvp.Key, out var existingList))
                {
                    existingList.AddRange(kvp.Value);
                }
                else
                {
                    merged[kvp.Key] = new List<T>(kvp.Value);
                }
            }

            return merged;
        }

        public static void SetSubmodelId(JToken submodel, string newId)
        {
            SetSubmodelValue(submodel, "id", newId);
        }

        public static void SetSubmodelIdShort(JToken submodel, string newId)
        {
            SetSubmodelValue(submodel, "idShort", newId);
        }

        /// <summary>
        /// Overwrites the named property on the submodel object; anything other than a JObject
        /// throws InvalidOperationException.
        /// </summary>
        private static void SetSubmodelValue(JToken submodel, string prop, string value)
        {
            if (submodel is JObject obj)
            {
                obj[prop] = value;
            }
            else
            {
                throw new InvalidOperationException("Expected the submodel to be a JObject.");
            }
        }
    }
}
