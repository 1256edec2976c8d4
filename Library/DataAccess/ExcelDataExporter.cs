/*
 * Writes products to a new .xlsx workbook using NPOI. The workbook gets a "products" sheet of
 * product-level columns, then one sheet for each distinct submodel key found across all products,
 * except the reserved BOM key. Each submodel sheet starts with the id, template and aasid columns,
 * followed by one column per distinct item display name, sorted. Header texts come from
 * ConfigConstants, the same names the importer looks up, so an exported file can be read back in.
 * The file is written to disk only after every sheet is built.
 */
using NPOI.XSSF.UserModel;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DataAccess
{
    public class ExcelDataExporter
    {
        public static void ExportProductsToExcel(List<Product> products, string filePath)
        {
            var workbook = new XSSFWorkbook();

            // 1) Create the products sheet
            var productsSheet = workbook.CreateSheet(ConfigConstants.ProductsSheet);
            CreateProductsSheet(productsSheet, products);

            // 2) For each submodel in the entire set, create a sheet
            var allSubmodelNames = GetAllSubmodelNames(products);
            foreach (var submodelName in allSubmodelNames)
            {
                var sheet = workbook.CreateSheet(submodelName);
                CreateSubmodelSheet(sheet, products, submodelName);
            }

            // FileMode.Create replaces any existing file at filePath; the using declaration
            // disposes the stream when the method returns.
            using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            workbook.Write(stream, false);
        }

        private static void CreateProductsSheet(NPOI.SS.UserModel.ISheet sheet, List<Product> products)
        {
            // The header order fixes column indices 0 to 6, and the row loop below writes to the
            // same indices, so the two must change together.
            var headerRow = sheet.CreateRow(0);
            headerRow.CreateCell(0).SetCellValue(ConfigConstants.ColumnId);
            headerRow.CreateCell(1).SetCellValue(ConfigConstants.ColumnParentId);
            headerRow.CreateCell(2).SetCellValue(ConfigConstants.ColumnAasId);
            headerRow.CreateCell(3).SetCellValue(ConfigConstants.ColumnAasShortId);
            headerRow.CreateCell(4).SetCellValue(ConfigConstants.ColumnName);
            headerRow.CreateCell(5).SetCellValue(ConfigConstants.ColumnType);
            headerRow.CreateCell(6).SetCellValue(ConfigConstants.ColumnImageUrl);

            int rowIndex = 1;
            foreach (var product in products)
            {
                var row = sheet.CreateRow(rowIndex++);
                row.CreateCell(0).SetCellValue(product.ID);
                // Null fields become empty cells, so every product row has all seven cells; ID is
                // written as it is.
                row.CreateCell(1).SetCellValue(product.ParentId ?? string.Empty);
                row.CreateCell(2).SetCellValue(product.AasId ?? string.Empty);
                row.CreateCell(3).SetCellValue(product.AasShortId ?? string.Empty);
                row.CreateCell(4).SetCellValue(product.Name ?? string.Empty);
                row.CreateCell(5).SetCellValue(product.Type ?? string.Empty);
                row.CreateCell(6).SetCellValue(product.ImageUrl ?? string.Empty);
            }
        }

        /// <summary>
        /// Writes a row only for products that carry this submodel, so products without it produce
        /// no row at all.
        /// </summary>
        private static void CreateSubmodelSheet(
            NPOI.SS.UserModel.ISheet sheet,
            List<Product> products,
            string submodelName
        )
        {
            // 1) Collect unique item display names => header columns
            var itemDisplayNames = new HashSet<string>();
            foreach (var product in products)
            {
                if (product.Submodels.TryGetValue(submodelName, out var sub))
                {
                    foreach (var item in sub.Items.Values)
                    {
                        // Columns are built from item display names under ordinal comparison, so
                        // "Weight" and "weight" would give two separate columns.
                        itemDisplayNames.Add(item.Name);
                    }
                }
            }

            // 2) Create header row
            var headerRow = sheet.CreateRow(0);
            headerRow.CreateCell(0).SetCellValue(ConfigConstants.ColumnId);
            headerRow.CreateCell(1).SetCellValue(ConfigConstants.ColumnTemplate);
            headerRow.CreateCell(2).SetCellValue(ConfigConstants.ColumnAasId);

            int colIndex = 3;
            var itemNameList = new List<string>(itemDisplayNames);
            // Sorting makes the item column order independent of product order, which keeps
            // repeated exports comparable.
            itemNameList.Sort();
            foreach (var itemName in itemNameList)
            {
                headerRow.CreateCell(colIndex++).SetCellValue(itemName);
            }

            // 3) Fill rows
            int rowIndex = 1;
            foreach (var product in products)
            {
                if (product.Submodels.TryGetValue(submodelName, out var sub))
                {
                    // rowIndex advances only when a row is written, so the sheet has no blank rows
                    // for skipped products.
                    var row = sheet.CreateRow(rowIndex++);
                    row.CreateCell(0).SetCellValue(product.ID);
                    row.CreateCell(1).SetCellValue(sub.Template?.Name ?? string.Empty);
                    row.CreateCell(2).SetCellValue(sub.AasId ?? string.Empty);

                    colIndex = 3;
                    // For each column in itemNameList, find the matching item by its normalized name
                    foreach (var itemName in itemNameList)
                    {
                        // Items are keyed by the trimmed, lower-cased header text, the same key
                        // the importer builds. For example, header "Weight" looks up key "weight";
                        // if no item has that key, the cell is left empty.
                        if (
                            sub.Items.TryGetValue(
                                itemName.Trim().ToLowerInvariant(),
                                out var itemObj
                            )
                        )
                        {
                            row.CreateCell(colIndex).SetCellValue(itemObj.RawValue ?? string.Empty);
                        }
                        else
                        {
                            // An empty cell is still created so that later values stay under their
                            // own headers.
                            row.CreateCell(colIndex).SetCellValue(string.Empty);
                        }
                        colIndex++;
                    }
                }
            }
        }

        // Gather unique submodel names (excluding reserved BOM)
        private static HashSet<string> GetAllSubmodelNames(List<Product> products)
        {
            var result = new HashSet<string>();
            foreach (var product in products)
            {
                foreach (var subKey in product.Submodels.Keys)
                {
                    // Skip the reserved BOM submodel
                    if (string.Compare(subKey, ConfigConstants.ReservedBomName) != 0)
                    {
                        // Only a key that compares equal to "BOM_RESERVED" under the default
                        // culture-sensitive, case-sensitive string.Compare is skipped; a key
                        // differing in case gets its own sheet.
                        result.Add(subKey);
                    }
                }
            }
            return result;
        }
    }
}
