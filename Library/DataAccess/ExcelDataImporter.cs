/*
 * Reads an Excel workbook with ExcelDataReader into a DataSet, using the first row as headers. It
 * builds products from the required "products" sheet and treats every other sheet as one submodel
 * named after that sheet. The imported products are then merged into a list of existing products:
 * products missing from the workbook are dropped, new ones are added whole, and matching ones are
 * updated field by field, with their submodels and items merged. Sheet names, column names and
 * product IDs are matched ignoring case and surrounding whitespace. Submodel rows without a usable
 * product ID or template go to a placeholder product "NONE".
 */
using System.Data;
using System.Text;
using ExcelDataReader;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DataAccess
{
    public class ExcelDataImporter : IDataImporter
    {
        /// <summary>
        /// Maps template display names to template ids; lookups use whatever comparer the caller's
        /// dictionary was built with.
        /// </summary>
        private readonly Dictionary<string, string> _displayNameToIdMap;

        public ExcelDataImporter(Dictionary<string, string> displayNameToIdMap)
        {
            _displayNameToIdMap = displayNameToIdMap;
        }

        public List<Product> ImportData(string filePath, List<Product>? existingProducts = null)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Excel file not found: {filePath}");
            }

            // With no existing list, every product from the workbook counts as new.
            if (existingProducts == null)
            {
                existingProducts = new List<Product>();
            }

            // This runs outside the try block, so existing products whose IDs are equal ignoring
            // case raise ToDictionary's ArgumentException unwrapped.
            var productDict = existingProducts.ToDictionary(
                p => p.ID,
                p => p,
                StringComparer.OrdinalIgnoreCase
            );

            try
            {
                // Registers the code-page encodings that ExcelDataReader needs on .NET Core for
                // legacy .xls files.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                using var stream = File.Open(filePath, FileMode.Open, FileAccess.Read);
                using var reader = ExcelReaderFactory.CreateReader(stream);

                // UseHeaderRow makes the first sheet row into DataColumn names, which is how
                // SafeGetString finds columns by header text.
                var dataSet = reader.AsDataSet(
                    new ExcelDataSetConfiguration
                    {
                        ConfigureDataTable = _ => new ExcelDataTableConfiguration
                        {
                            UseHeaderRow = true,
                        },
                    }
                );

                if (dataSet == null || dataSet.Tables.Count == 0)
                {
                    throw new InvalidDataException("No worksheets found in the Excel file.");
                }

                // The first table whose trimmed name equals "products" ignoring case is used.
                var productsSheet = FindSheetByName(dataSet, ConfigConstants.ProductsSheet);
                if (productsSheet == null)
                {
                    throw new InvalidDataException(
                        $"Required sheet '{ConfigConstants.ProductsSheet}' not found."
                    );
                }

                var excelProducts = LoadProducts(productsSheet);

                // Every other table is loaded as a submodel in workbook order, including one named
                // BOM_RESERVED, since nothing here filters it out.
                foreach (DataTable table in dataSet.Tables)
                {
                    if (!IsProductsSheet(table.TableName))
                    {
                        // LoadSubmodels may add the "NONE" placeholder to excelProducts, so the
                        // placeholder also reaches the result.
                        LoadSubmodels(table, excelProducts);
                    }
                }

                var excelKeys = new HashSet<string>(
                    excelProducts.Keys,
                    StringComparer.OrdinalIgnoreCase
                );

                // ToList collects the keys first, so productDict is not modified while it is being
                // enumerated.
                var productsToRemove = productDict.Keys.Where(k => !excelKeys.Contains(k)).ToList();

                foreach (var k in productsToRemove)
                {
                    productDict.Remove(k);
                }

                foreach (var (key, excelProduct) in excelProducts)
                {
                    if (!productDict.TryGetValue(key, out var existing))
                    {
                        productDict[key] = excelProduct;
                        continue;
                    }

                    // SafeGetString returns "" for a blank cell and null only when the column is
                    // absent. A blank cell therefore overwrites the field with "", while a missing
                    // column keeps the old value.
                    existing.ParentId = excelProduct.ParentId ?? existing.ParentId;
                    existing.AasId = excelProduct.AasId ?? existing.AasId;
                    existing.AasShortId = excelProduct.AasShortId ?? existing.AasShortId;
                    existing.Name = excelProduct.Name ?? existing.Name;
                    existing.Type = excelProduct.Type ?? existing.Type;
                    existing.ImageUrl = excelProduct.ImageUrl ?? existing.ImageUrl;

                    MergeSubmodels(existing.Submodels, excelProduct.Submodels);
                }

                // Only products present in the workbook remain, because all others were removed
                // above.
                return productDict.Values.ToList();
            }
            catch (Exception ex)
                when (ex is IOException
                    || ex is InvalidDataException
                    || ex is ExcelDataReader.Exceptions.ExcelReaderException
                )
            {
                // Only IO, InvalidData and ExcelDataReader exceptions are wrapped, keeping the
                // cause as the inner exception; other exceptions propagate unchanged, and the
                // FileNotFoundException above is thrown before the try block.
                throw new InvalidDataException("Error reading Excel file.", ex);
            }
        }

        /// <summary>
        /// Merges submodels by key; a submodel new to the product is taken whole, and one already
        /// present is updated in place.
        /// </summary>
        private void MergeSubmodels(
            Dictionary<string, Submodel> existingSubmodels,
            Dictionary<string, Submodel> excelSubmodels
        )
        {
            foreach (var kvp in excelSubmodels)
            {
                string subKey = kvp.Key;
                Submodel excelSub = kvp.Value;

                if (!existingSubmodels.TryGetValue(subKey, out var existingSub))
                {
                    existingSubmodels[subKey] = excelSub;
                }
                else
                {
                    // On this path excelSub comes from LoadSubmodels, which always sets Template,
                    // so the imported TemplateRef replaces the stored one.
                    existingSub.Template = excelSub.Template ?? existingSub.Template;
                    existingSub.AasId = excelSub.AasId ?? existingSub.AasId;
                    // Duplicate status and the template check are always taken from the current
                    // import, so a flag from an earlier import is cleared once it no longer holds.
                    existingSub.IsDuplicate = excelSub.IsDuplicate;
                    existingSub.Validation = excelSub.Validation;

                    foreach (var itemKvp in excelSub.Items)
                    {
                        string itemKey = itemKvp.Key;
                        SubmodelItem excelItem = itemKvp.Value;

                        if (!existingSub.Items.TryGetValue(itemKey, out var existingItem))
                        {
                            existingSub.Items[itemKey] = excelItem;
                        }
                        else
                        {
                            // A blank or whitespace value leaves the stored item unchanged. For
                            // example, a stored "12" with an empty cell stays "12", so clearing a
                            // cell does not clear the value.
                            if (!string.IsNullOrWhiteSpace(excelItem.RawValue))
                            {
                                existingItem.RawValue = excelItem.RawValue;
                                // Items from LoadSubmodels carry a null ConvertedValue, so the
                                // stored converted value is kept here.
                                existingItem.ConvertedValue =
                                    excelItem.ConvertedValue ?? existingItem.ConvertedValue;
                                existingItem.Validation =
                                    excelItem.Validation ?? existingItem.Validation;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first table whose name matches, or null if none does.
        /// </summary>
        private DataTable? FindSheetByName(DataSet dataSet, string sheetNameLiteral)
        {
            if (dataSet == null)
                return null;

            foreach (DataTable table in dataSet.Tables)
            {
                if (IsSheetNameMatch(table.TableName, sheetNameLiteral))
                {
                    return table;
                }
            }
            return null;
        }

        private bool IsSheetNameMatch(string actualName, string literal)
        {
            return string.Equals(actualName.Trim(), literal.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private bool IsProductsSheet(string sheetName)
        {
            return IsSheetNameMatch(sheetName, ConfigConstants.ProductsSheet);
        }

        /// <summary>
        /// The first row with a given ID wins; a later row with "p1" after "P1" is ignored because
        /// the dictionary ignores case.
        /// </summary>
        private Dictionary<string, Product> LoadProducts(DataTable productsTable)
        {
            var productDict = new Dictionary<string, Product>(StringComparer.OrdinalIgnoreCase);

            foreach (DataRow row in productsTable.Rows)
            {
                string id = SafeGetString(row, ConfigConstants.ColumnId);
                string aasId = SafeGetString(row, ConfigConstants.ColumnAasId);
                string aasShortId = SafeGetString(row, ConfigConstants.ColumnAasShortId);
                string parentId = SafeGetString(row, ConfigConstants.ColumnParentId);
                string name = SafeGetString(row, ConfigConstants.ColumnName);
                string type = SafeGetString(row, ConfigConstants.ColumnType);
                string imageUrl = SafeGetString(row, ConfigConstants.ColumnImageUrl);

                // A single row without an ID fails the whole import, and the message names that
                // row's name cell.
                if (string.IsNullOrWhiteSpace(id))
                {
                    throw new InvalidDataException(
                        $"No valid ID defined for product with name '{name}'"
                    );
                }

                if (!productDict.ContainsKey(id))
                {
                    productDict[id] = new Product
                    {
                        ID = id,
                        ParentId = parentId,
                        AasId = aasId,
                        AasShortId = aasShortId,
                        Name = name,
                        Type = type,
                        ImageUrl = imageUrl,
                    };
                }
            }

            // Reached only when the sheet has no data rows, because any row without an ID has
            // already thrown above.
            if (productDict.Count == 0)
            {
                throw new InvalidDataException(
                    "No valid products found in the 'Products' sheet."
                );
            }

            return productDict;
        }

        /// <summary>
        /// Each row is one product's instance of the submodel named after the sheet.
        /// </summary>
        private void LoadSubmodels(DataTable submodelTable, Dictionary<string, Product> products)
        {
            // Preserve original for storage
            string submodelNameOriginal = submodelTable.TableName.Trim();

            var columnNames = GetColumnNames(submodelTable);

            foreach (DataRow row in submodelTable.Rows)
            {
                string productId = SafeGetString(row, ConfigConstants.ColumnId);
                string templateName = SafeGetString(row, ConfigConstants.ColumnTemplate);
                string aasId = SafeGetString(row, ConfigConstants.ColumnAasId);

                // Example: a row with id "P1" but a blank template is stored under "NONE", not
                // under P1.
                if (string.IsNullOrWhiteSpace(productId) || string.IsNullOrWhiteSpace(templateName))
                {
                    productId = ConfigConstants.ProductInvalidId;
                }

                // IDs absent from the products sheet also go to "NONE"; the lookup ignores case
                // because LoadProducts built the dictionary that way.
                if (!products.TryGetValue(productId, out var product))
                {
                    if (!products.TryGetValue(ConfigConstants.ProductInvalidId, out product))
                    {
                        product = new Product
                        {
                            ID = ConfigConstants.ProductInvalidId,
                            Name = "Unknown Product Reference",
                            Type = "Dummy/Placeholder",
                        };
                        products[ConfigConstants.ProductInvalidId] = product;
                    }
                    // One placeholder is created per import and shared by all unmatched rows
                    // across all sheets.
                    product = products[ConfigConstants.ProductInvalidId];
                }

                // When we add a new submodel for this product:
                if (!product.Submodels.ContainsKey(submodelNameOriginal))
                {
                    // 1) Create Submodel
                    var newSubmodel = new Submodel
                    {
                        Name = submodelNameOriginal,
                        AasId = aasId,
                    };

                    // When the name is not found, foundTemplateId is null, so the TemplateRef
                    // still keeps the name but carries no id; a sheet without a template column
                    // looks up an empty name.
                    if (!_displayNameToIdMap.TryGetValue(templateName ?? string.Empty, out var foundTemplateId))
                    {
                        // The submodel is still stored; only its validation is marked Invalid.
                        newSubmodel.Validation.Code = ValidationCode.Invalid;
                        newSubmodel.Validation.Description =
                            $"No custom template found: '{templateName}'";
                    }

                    newSubmodel.Template = new TemplateRef
                    {
                        Id = foundTemplateId,
                        Name = templateName,
                    };

                    product.Submodels[submodelNameOriginal] = newSubmodel;
                }
                else
                {
                    // Because unmatched rows share "NONE", the second unmatched row in a sheet
                    // also lands here, which flags the placeholder's submodel as duplicate and
                    // drops that row's columns.
                    var existingSubmodel = product.Submodels[submodelNameOriginal];
                    // Another row for the same product in this sheet, so mark as duplicate
                    existingSubmodel.IsDuplicate = true;
                    // The values of the first row stay; later rows for the same product only set
                    // the flag.
                    continue; // skip column-based reading
                }

                // Now read columns
                var submodel = product.Submodels[submodelNameOriginal];

                foreach (var colName in columnNames)
                {
                    // Skip known columns; the aasid column is already held in Submodel.AasId.
                    if (
                        !IsColumnNameMatch(colName, ConfigConstants.ColumnId)
                        && !IsColumnNameMatch(colName, ConfigConstants.ColumnTemplate)
                        && !IsColumnNameMatch(colName, ConfigConstants.ColumnAasId)
                    )
                    {
                        // A blank cell gives "", which MergeSubmodels treats as leaving an
                        // existing value unchanged.
                        string colValue = SafeGetString(row, colName);
                        // The trimmed, lower-cased header is the item key, the same key the
                        // exporter uses for lookup.
                        string colKey = colName.Trim().ToLowerInvariant();

                        // Name keeps the header's original case (already trimmed), and validation
                        // starts as Ok.
                        submodel.Items[colKey] = new SubmodelItem
                        {
                            Name = colName, // The original name
                            RawValue = colValue,
                            ConvertedValue = null,
                            Validation = new ValidationResult
                            {
                                Code = ValidationCode.Ok,
                                Description = string.Empty,
                            },
                        };
                    }
                }
            }
        }

        private List<string> GetColumnNames(DataTable table)
        {
            var columns = new List<string>();
            foreach (DataColumn col in table.Columns)
            {
                columns.Add(col.ColumnName.Trim());
            }
            return columns;
        }

        private bool IsColumnNameMatch(string columnName, string constantName)
        {
            return string.Equals(
                columnName.Trim(),
                constantName.Trim(),
                StringComparison.OrdinalIgnoreCase
            );
        }

        /// <summary>
        /// Scans the row's columns for each call and returns null when no header matches.
        /// </summary>
        private string? SafeGetString(DataRow row, string columnConstant)
        {
            foreach (DataColumn col in row.Table.Columns)
            {
                if (IsColumnNameMatch(col.ColumnName, columnConstant))
                {
                    object cellValue = row[col];
                    // Empty cells hold DBNull, whose ToString gives "". Other values use their own
                    // ToString; a double 12.5, for example, becomes "12.5" in the current culture.
                    return cellValue?.ToString()?.Trim();
                }
            }

            return null;
        }
    }
}
