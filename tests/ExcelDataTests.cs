/*
 * Checks ExcelDataImporter, ExcelDataExporter and ValidationService on workbooks written by
 * Workbooks.Write. The importer is built from the name-to-id map of templates.json, which holds
 * only TemplateA and TemplateB. An import turns a products sheet (its name matched without regard
 * to case) and one sheet per submodel into Product objects, matching rows by id and keying items
 * by the lower-cased column header. Rows that cannot be placed land in one catch-all product with
 * ID ConfigConstants.ProductInvalidId. Re-importing into an existing list updates it in place, and
 * export writes it back so that a new import gives the same data.
 */
using NPOI.XSSF.UserModel;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DataAccess;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.TemplateManagement;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.ValidationService;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Tests;

public class ExcelDataTests
{
    private readonly ExcelDataImporter _importer = new(new SubmodelManager(Workbooks.TemplatesJson).GetTemplateNameToIdMap());

    [Fact]
    public void LoadData_ReadsProductsAndSubmodels_AndValidationCountsAgree()
    {
        // The sheets hold the edge cases: P1 has two Mechanics rows, P2 names TemplateC which is
        // not in the map, P3 is no product, Electronics has a blank template and Notes has no
        // template column.
        var products = _importer.ImportData(Workbooks.Write(
            ("Products", [["id", "name", "type", "parentid"], ["P1", "Product One", "Physical", ""], ["P2", "Product Two", "Virtual", "P1"]]),
            ("Mechanics", [["id", "template", "Length", "Width"], ["P1", "TemplateA", "100", "50"], ["P1", "TemplateA", "1", "1"],
                ["P2", "TemplateC", "200", "80"], ["P3", "TemplateA", "150", "60"]]),
            ("Electronics", [["id", "template", "Voltage"], ["P1", "", "230"]]),
            ("Notes", [["id", "Text"], ["P1", "No template column"]])));

        var summary = new ValidationService().Validate(products);

        // Products come in sheet order, with the catch-all product last.
        Assert.Equal(["P1", "P2", ConfigConstants.ProductInvalidId], products.Select(p => p.ID));
        var (p1, p2, none) = (products[0], products[1], products[2]);
        Assert.Equal(("Product Two", "Virtual", "P1"), (p2.Name, p2.Type, p2.ParentId));

        var mechanics = p1.Submodels["Mechanics"];
        Assert.Equal(("urn:stand-in:template:A", "TemplateA"), (mechanics.Template.Id, mechanics.Template.Name));
        // The first P1 row supplies the values (100 and 50); the second row only marks the
        // submodel as a duplicate.
        Assert.Equal(("Length", "100", "50"), (mechanics.Items["length"].Name, mechanics.Items["length"].RawValue, mechanics.Items["width"].RawValue));
        Assert.Equal(ValidationCode.Invalid, mechanics.Validation.Code);
        Assert.Equal("Duplicate submodel.", mechanics.Validation.Description);

        // A template name missing from the map leaves Template.Id null, and the submodel stays on
        // P2 but is invalid.
        Assert.Null(p2.Submodels["Mechanics"].Template.Id);
        Assert.Equal("Missing template ID field.", p2.Submodels["Mechanics"].Validation.Description);

        Assert.Equal("150", none.Submodels["Mechanics"].Items["length"].RawValue);
        // Although this Electronics row names P1, its blank template sends it to the catch-all
        // product, as the Notes row without a template column is sent too.
        Assert.Equal("230", none.Submodels["Electronics"].Items["voltage"].RawValue);
        Assert.Equal(ValidationCode.Invalid, none.Submodels["Electronics"].Validation.Code);
        Assert.Equal(("No template column", ValidationCode.Invalid), (none.Submodels["Notes"].Items["text"].RawValue, none.Submodels["Notes"].Validation.Code));

        // Worked totals: 3 products counting the catch-all, none invalid; 5 submodels (Mechanics
        // on P1, P2 and the catch-all, plus Electronics and Notes), of which 4 are invalid (all
        // but P3's TemplateA row); items are 2 + 2 + 2 + 1 + 1 = 8.
        Assert.Equal((3, 0, 5, 4, 8), (summary.TotalProducts, summary.InvalidProducts, summary.TotalSubmodels, summary.InvalidSubmodels, summary.TotalItems));
    }

    [Fact]
    public void LoadData_RejectsMissingFile_MissingProductsSheet_AndBlankProductId()
    {
        // A missing file surfaces as FileNotFoundException itself, while the other failures below
        // come wrapped in InvalidDataException with the cause as the inner exception.
        Assert.Throws<FileNotFoundException>(() => _importer.ImportData(Workbooks.TempPath()));

        var noProducts = Assert.Throws<InvalidDataException>(() => _importer.ImportData(Workbooks.Write(("Mechanics", [["id", "template"], ["P1", "TemplateA"]]))));
        Assert.Equal("Required sheet 'products' not found.", noProducts.InnerException!.Message);

        // Workbooks.Write leaves the blank id cell out, and that one row rejects the whole import.
        var blankId = Assert.Throws<InvalidDataException>(() => _importer.ImportData(Workbooks.Write(("products", [["id", "name"], ["", "Nameless"]]))));
        Assert.Equal("No valid ID defined for product with name 'Nameless'", blankId.InnerException!.Message);
    }

    [Fact]
    public void LoadData_ReimportMergesIntoTheExistingList_AndKeepsWhatTheFileLacks()
    {
        // Loaded before the templates, as the help's steps allow: the submodel is invalid then.
        var existing = new ExcelDataImporter([]).ImportData(Workbooks.Write(
            ("products", [["id", "name", "aasid"], ["P1", "Old name", "urn:aas:1"], ["OLD", "Gone", "urn:aas:2"]]),
            ("Mechanics", [["id", "template", "aasid", "Length", "Width"], ["P1", "TemplateA", "urn:sm:1", "100", "50"]])));

        // The new file has no aasid columns and leaves Length blank, so those values must survive
        // from the existing list while Name and Width are replaced; product OLD, absent from the
        // file, is dropped.
        var merged = _importer.ImportData(Workbooks.Write(
            ("products", [["id", "name"], ["P1", "New name"]]),
            ("Mechanics", [["id", "template", "Length", "Width"], ["P1", "TemplateA", "", "60"]])), existing);
        // Validation is run again because the earlier result was computed without templates.
        new ValidationService().Validate(merged);

        var p1 = Assert.Single(merged);
        // The merge updates the existing Product object rather than building a new one.
        Assert.Same(existing[0], p1);
        Assert.Equal(("New name", "urn:aas:1"), (p1.Name, p1.AasId));
        var mechanics = p1.Submodels["Mechanics"];
        Assert.Equal(("urn:sm:1", "100", "60"), (mechanics.AasId, mechanics.Items["length"].RawValue, mechanics.Items["width"].RawValue));
        Assert.Equal(("urn:stand-in:template:A", ValidationCode.Ok), (mechanics.Template.Id, mechanics.Validation.Code));
    }

    [Fact]
    public void Export_ThenImport_GivesBackTheProducts_AndWritesNoBomSheet()
    {
        var products = _importer.ImportData(Workbooks.Write(
            ("products", [["id", "name", "type", "parentid"], ["P1", "One", "Physical", ""], ["P2", "Two", "Virtual", "P1"]]),
            ("Mechanics", [["id", "template", "Length", "Width"], ["P1", "TemplateA", "100", "50"], ["P2", "TemplateA", "200", "80"]])));
        foreach (var product in products)
        {
            product.AasId = "urn:aas:" + product.ID;
            product.Submodels["Mechanics"].AasId = "urn:sm:" + product.ID;
        }
        // Only P1 gets a bill-of-material submodel, and the export must not write a sheet for it.
        products[0].Submodels[ConfigConstants.ReservedBomName] = new Submodel { AasId = "urn:bom" };

        var path = Workbooks.TempPath();
        ExcelDataExporter.ExportProductsToExcel(products, path);

        using (var stream = File.OpenRead(path))
        {
            var workbook = new XSSFWorkbook(stream);
            Assert.Equal(["products", "Mechanics"], Enumerable.Range(0, workbook.NumberOfSheets).Select(workbook.GetSheetName));
        }
        // Folds every compared field into one string, so a single sequence comparison covers ids,
        // names, types, shell and submodel ids, template id and all item values.
        static string Describe(Product p) => $"{p.ID}|{p.ParentId}|{p.AasId}|{p.Name}|{p.Type}|{p.Submodels["Mechanics"].AasId}|"
            + $"{p.Submodels["Mechanics"].Template.Id}|{string.Join(",", p.Submodels["Mechanics"].Items.Select(i => $"{i.Key}={i.Value.RawValue}"))}";
        var reloaded = _importer.ImportData(path);
        Assert.Equal(products.Select(Describe), reloaded.Select(Describe));

        // Exported again, the sheet keeps the same columns: the aasid column is not read back as an item.
        ExcelDataExporter.ExportProductsToExcel(reloaded, path);
        using var again = File.OpenRead(path);
        // Column order is id, template, aasid, then the items in their stored order.
        Assert.Equal(["id", "template", "aasid", "Length", "Width"], new XSSFWorkbook(again).GetSheet("Mechanics").GetRow(0).Cells.Select(c => c.StringCellValue));
    }
}
