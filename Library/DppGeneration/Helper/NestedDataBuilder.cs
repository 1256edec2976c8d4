/*
 * Derives structured data from products. It turns underscore-separated item names into nested
 * dictionaries, links a flat product list into parent and child trees, and renders a
 * bill-of-material submodel as JSON for a product and its direct children. BuildProductHierarchy
 * must run before GenerateBomJson, since the bill of material reads the ChildProducts lists it
 * fills.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DppGeneration.Helper
{
    public static class NestedDataBuilder
    {
        /// <summary>
        /// Walks every item of every submodel, skipping null submodels, null items and blank names,
        /// and inserts each raw value under its name's path in the "data" entry; a null value
        /// becomes an empty string.
        /// </summary>
        public static Dictionary<string, object> BuildNestedData(Product product)
        {
            // Keys compare case-insensitively at every level, so "Color" and "color" land on the
            // same entry.
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var dataDict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            if (product?.Submodels == null)
            {
                result["data"] = dataDict;
                return result;
            }

            foreach (Submodel? sm in product.Submodels.Values)
            {
                if (sm?.Items == null)
                    continue;

                foreach( SubmodelItem? item in sm.Items.Values) {
                    string nameKey = item?.Name ?? "";
                    if (string.IsNullOrWhiteSpace(nameKey))
                        continue;

                    string rawVal = item?.RawValue ?? "";
                    InsertValue(dataDict, nameKey, rawVal);
                }
            }
            result["data"] = dataDict;

            return result;
        }

        /// <summary>
        /// Splits the name on underscores and walks or creates one dictionary per segment, storing
        /// the value at the last one: "Nameplate_Address_City" with "Berlin" yields
        /// dict["Nameplate"]["Address"]["City"] = "Berlin".
        /// </summary>
        private static void InsertValue(Dictionary<string, object> dict, string underscoredName, string value)
        {
            // Empty segments are dropped, so "A__B" behaves like "A_B", and a name of only
            // underscores inserts nothing.
            var segments = underscoredName.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            var current = dict;

            for (int i = 0; i < segments.Length; i++)
            {
                var seg = segments[i];
                bool isLeaf = (i == segments.Length - 1);

                if (isLeaf)
                {
                    // A later leaf at the same path replaces whatever was there, including a
                    // nested dictionary built by earlier names.
                    current[seg] = value;
                }
                else
                {
                    if (current.TryGetValue(seg, out var existing))
                    {
                        if (existing is Dictionary<string, object> dictVal)
                        {
                            current = dictVal;
                        }
                        else
                        {
                            // A plain value sitting where a branch is needed is replaced by a new
                            // dictionary: after "A" = "x", inserting "A_B" discards "x".
                            var newDict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            current[seg] = newDict;
                            current = newDict;
                        }
                    }
                    else
                    {
                        var newDict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        current[seg] = newDict;
                        current = newDict;
                    }
                }
            }
        }


        /// <summary>
        /// Resets every ChildProducts list, attaches each product to its parent, and returns the
        /// products whose parent is empty or not in the list; duplicate IDs make ToDictionary
        /// throw.
        /// </summary>
        public static List<Product> BuildProductHierarchy(List<Product> products)
        {
            var map = products.ToDictionary(p => p.ID, p => p);

            var rootProducts = new List<Product>();
            var visited = new HashSet<string>();

            //Cycle check
            foreach (var product in products)
            {
                Product current = product;
                var ancestors = new HashSet<string>();

                // All lists are reset in this first pass, before the second pass adds any child,
                // so no child added for one product is wiped when a later product is visited.
                product.ChildProducts = new List<Product>();
                // Follows the parent chain upward, collecting parent ids, and stops when the chain
                // leaves the list.
                while (!string.IsNullOrEmpty(current.ParentId))
                {
                    if (!map.ContainsKey(current.ParentId))
                        break;
                    // A parent seen twice on one chain means a cycle: a product whose ParentId is
                    // its own ID throws on the second step.
                    if (ancestors.Contains(current.ParentId))
                        throw new InvalidOperationException($"Circular reference detected involving Product ID: {current.ParentId}");
                    ancestors.Add(current.ParentId);
                    current = map[current.ParentId];
                }
                visited.Add(product.ID);
            }

            // Products keep their input order within each parent's ChildProducts and within the
            // returned roots.
            foreach (var product in products)
            {
                if (!string.IsNullOrEmpty(product.ParentId) && map.ContainsKey(product.ParentId))
                {
                    var parent = map[product.ParentId];
                    parent.ChildProducts.Add(product);
                }
                else
                {
                    rootProducts.Add(product);
                }
            }

            return rootProducts;
        }

        /// <summary>
        /// Maps each product's AasId to a one-element list holding its bill of material; a product
        /// without children maps to a list holding null, and a repeated AasId keeps only the last
        /// one.
        /// </summary>
        public static Dictionary<string, List<JToken>> GenerateBomJson(List<Product> products, string submodelId)
        {
            var aasToBomMap = new Dictionary<string, List<JToken>>();

            foreach (var product in products)
            {
                var json = GenerateBomJson(product, submodelId);
                aasToBomMap[product.AasId] = new List<JToken>() { json };
            }

            return aasToBomMap;
        }

        /// <summary>
        /// Returns null when there are no children; otherwise one top-level entity for the product
        /// whose statements list only its direct children, so grandchildren do not appear.
        /// </summary>
        public static JToken GenerateBomJson(Product product, string submodelId = "")
        {
            if (product.ChildProducts == null || !product.ChildProducts.Any())
                return null; 

            // Blank names fall back to the product ID for the idShort; the same rule applies to
            // each child.
            var parentName = string.IsNullOrWhiteSpace(product.Name) ? product.ID : product.Name;

            // Property names are written exactly as declared here, since no naming policy is set;
            // "qualifiers" and "kind" are placeholders that the upload step replaces.
            var bomJsonObj = new
            {
                kind = "Submodel",
                qualifiers = "Instance",
                id = submodelId,
                semanticId = new
                {
                    keys = new[]
                    {
                        new { type = "GlobalReference", value = "https://admin-shell.io/idta/HierarchicalStructures/1/1/Submodel" }
                    },
                    type = "ExternalReference"
                },
                idShort = "Bill of Material",
                statements = new[]
                {
                    new
                    {
                        // Each entity points to its asset through globalAssetId, set from the
                        // product's AasId, so children need their AasId filled first to be linked.
                        modelType = "Entity",
                        entityType = "SelfManagedEntity",
                        globalAssetId = product.AasId,
                        idShort = parentName,
                        statements = product.ChildProducts.Select(child =>
                        {
                            var childName = string.IsNullOrWhiteSpace(child.Name)
                                ? child.ID
                                : child.Name;

                            return new
                            {
                                modelType = "Entity",
                                entityType = "SelfManagedEntity",
                                globalAssetId = child.AasId,
                                idShort    = childName,
                            };
                        }).ToArray()
                    }
                }
            };

            // Serialised with System.Text.Json and parsed back with Newtonsoft, because the
            // callers edit the result as a JToken.
            string jsonOutput = System.Text.Json.JsonSerializer.Serialize(bomJsonObj, new JsonSerializerOptions { WriteIndented = true});
            return JToken.Parse(jsonOutput);
        }
    }
}
