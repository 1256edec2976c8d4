/*
 * The main window. Load Submodels fetches the custom templates from the server into a
 * SubmodelManager and shows them in the Templates View. Select Excel File and Load Data import the
 * workbook into the product list, merging into what was loaded before, validate it and show it in
 * the Products View. Save DPP uploads every product, children before their parent, and shows the
 * results window. Export Excel writes the products, with their AAS and submodel ids, back to a
 * workbook. Both clients are built from the appSettings MnestixBaseUrl and MnestixApiKey.
 */
using System.Configuration;
using System.Drawing;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.DemonstratorApp.Help;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.DemonstratorApp.Results;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DataAccess;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DppGeneration;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DppGeneration.Helper;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.TemplateManagement;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.ValidationService;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.DemonstratorApp;

public partial class MainForm : Form
{
    /// <summary>
    /// The outcome of uploading one product, as the results window shows it.
    /// </summary>
    public class ProductUploadResult
    {
        /// <summary>
        /// Set from the products' own values when the upload loop starts, before the ingestion is
        /// awaited.
        /// </summary>
        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public Product ProductRef { get; set; }
        /// <summary>
        /// Never null once the loop has handled the product: it comes from the ingestion, is built
        /// from the product's submodels, or holds one failed result.
        /// </summary>
        public AddDataToAasResponse Response { get; set; }
    }

    /// <summary>
    /// Both clients are built once in the constructor and shared by every handler, so all uploads
    /// go to the same server with the same key.
    /// </summary>
    private readonly MnestixApiClient _mnestixClient;
    private readonly BasyxApiClient _basyxClient;

    // Null until Load Submodels succeeds.
    private SubmodelManager _submodelManager;
    /// <summary>
    /// Stays null until a file is picked. Load Data refuses to run while it is null or blank.
    /// </summary>
    private string _excelFilePath;
    /// <summary>
    /// Starts empty and is replaced by each successful import. Save DPP and Export Excel both drop
    /// the ProductInvalidId placeholder from it before use.
    /// </summary>
    private List<Product> _products = new();

    public MainForm()
    {
        InitializeComponent();
        // AppSettings gives null for a key that is not configured, and that null is passed on to
        // both clients unchecked.
        var baseUrl = ConfigurationManager.AppSettings["MnestixBaseUrl"];
        var apiKey = ConfigurationManager.AppSettings["MnestixApiKey"];
        _mnestixClient = new MnestixApiClient(baseUrl, apiKey);
        // The BaSyx routes sit under /repo on the same server.
        _basyxClient = new BasyxApiClient(baseUrl, apiKey);
    }

    private async void buttonLoadSubmodels_Click(object sender, EventArgs e)
    {
        // Disabling the whole panel stops a second click from starting another load while the
        // await is pending. The finally block turns the panel back on even after an error.
        panelButtons.Enabled = false;
        try
        {
            // The field is assigned only after both the fetch and the SubmodelManager constructor
            // succeed. If either throws, the earlier manager and the Templates View stay as they
            // were.
            _submodelManager = new SubmodelManager(await _mnestixClient.GetAllCustomSubmodelsAsync());
            ShowTemplates();
            tabControlViews.SelectedTab = tabPageTemplates;
            statusLabel.Text = $"{_submodelManager.GetSubmodelMappings().Count} submodel templates loaded.";
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Load Submodels", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            panelButtons.Enabled = true;
        }
    }

    private void buttonSelectExcel_Click(object sender, EventArgs e)
    {
        using var dialog = new OpenFileDialog { Title = "Select Excel File", Filter = "Excel files (*.xlsx;*.xls)|*.xlsx;*.xls" };
        // Cancelling leaves the earlier path and label unchanged.
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
            _excelFilePath = dialog.FileName;
            labelFilePath.Text = _excelFilePath;
        }
    }

    private void buttonLoadData_Click(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_excelFilePath))
        {
            MessageBox.Show(this, "Please select an Excel file first.", "Load Data");
            return;
        }

        try
        {
            // The current list goes in, so a reload merges into it.
            var templateMap = _submodelManager?.GetTemplateNameToIdMap() ?? new Dictionary<string, string>();
            // The importer's result replaces the list only when ImportData returns. If it throws,
            // the earlier list is kept, and no validation or redraw happens. While no submodels
            // are loaded, the importer gets an empty template map.
            _products = new ExcelDataImporter(templateMap).ImportData(_excelFilePath, _products);
        }
        catch (Exception ex)
        {
            // Shows the inner exception's message when there is one, otherwise the exception's own
            // message.
            MessageBox.Show(this, ex.InnerException?.Message ?? ex.Message, "Load Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        // Validation covers the whole merged list, not only the rows just read. Its summary fills
        // the status line.
        var summary = new ValidationService().Validate(_products);
        ShowProducts();
        tabControlViews.SelectedTab = tabPageProducts;
        statusLabel.Text = $"Products: {summary.TotalProducts} ({summary.InvalidProducts} invalid), "
            + $"submodels: {summary.TotalSubmodels} ({summary.InvalidSubmodels} invalid), items: {summary.TotalItems}";
    }

    private async void buttonSaveDpp_Click(object sender, EventArgs e)
    {
        // Both are needed: the hierarchy comes from the products, and the ingestion is given the
        // SubmodelManager.
        if (_products.Count == 0 || _submodelManager == null)
        {
            MessageBox.Show(this, "Please load the submodels and the product data first.", "Save DPP");
            return;
        }

        // The placeholder product only holds the rows that were skipped.
        var products = _products.Where(p => p.ID != ConfigConstants.ProductInvalidId).ToList();
        List<Product> rootProducts;
        try
        {
            // If the hierarchy cannot be built, the save stops here before any upload, with the
            // panel still enabled.
            rootProducts = NestedDataBuilder.BuildProductHierarchy(products);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Save DPP", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        // Each product's exceptions are caught inside the loop, so one failure does not stop the
        // rest, and the panel is re-enabled after the last product.
        panelButtons.Enabled = false;
        var results = new List<ProductUploadResult>();
        var ingestion = new ProductDataIngestionLogic();
        // Children go first, so that a parent's bill of material carries their AasIds.
        foreach (var product in ChildrenFirst(rootProducts))
        {
            statusLabel.Text = $"Saving product {product.ID}...";
            var result = new ProductUploadResult { ProductId = product.ID, ProductName = product.Name, ProductRef = product };
            try
            {
                // Products are uploaded one after another, each awaited before the next starts.
                // The first element of the returned pair is discarded.
                var (_, response) = await ingestion.IngestProductAsync(product, _mnestixClient, _basyxClient, _submodelManager);
                // The ingestion answers no response, so one is built from the uploaded submodels.
                result.Response = response ?? new AddDataToAasResponse
                {
                    Results = product.Submodels.Select(s => new AasDataSupplyResult
                    {
                        TemplateId = s.Value.Template?.Id ?? s.Key,
                        Success = true,
                        GeneratedSubmodelId = s.Value.AasId,
                    }).ToList(),
                };
            }
            catch (Exception ex)
            {
                // A failed product gets a single result with Success false and no TemplateId, so
                // the count below treats it as not saved.
                result.Response = new AddDataToAasResponse { Results = { new AasDataSupplyResult { Success = false, Message = ex.Message } } };
            }
            results.Add(result);
        }
        panelButtons.Enabled = true;

        // A product counts as saved only if every result in its response succeeded, and a response
        // with no results counts as saved. For example, with three products where one has a failed
        // template, this reads "2 of 3 products saved."
        statusLabel.Text = $"{results.Count(r => r.Response.Results.All(x => x.Success))} of {results.Count} products saved.";
        new UploadResultsForm(results).Show(this);
    }

    /// <summary>
    /// Recursive post-order walk of the hierarchy. For root A with children B (whose child is C)
    /// and D, it yields C, B, D, A, so every child comes before its parent.
    /// </summary>
    private static IEnumerable<Product> ChildrenFirst(IEnumerable<Product> products) =>
        products.SelectMany(p => ChildrenFirst(p.ChildProducts).Append(p));

    private void buttonExportExcel_Click(object sender, EventArgs e)
    {
        // This check counts the placeholder too. A list holding only the placeholder passes it,
        // and an empty product list is then written.
        if (_products.Count == 0)
        {
            MessageBox.Show(this, "Please load the product data first.", "Export Excel");
            return;
        }

        using var dialog = new SaveFileDialog { Title = "Export Excel", Filter = "Excel files (*.xlsx)|*.xlsx", FileName = "products.xlsx" };
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            // Exports the flat list, children included, not the hierarchy that Save DPP builds.
            ExcelDataExporter.ExportProductsToExcel(_products.Where(p => p.ID != ConfigConstants.ProductInvalidId).ToList(), dialog.FileName);
            statusLabel.Text = $"Exported to {dialog.FileName}.";
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Export Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void buttonHelp_Click(object sender, EventArgs e)
    {
        new HelpForm().Show(this);
    }

    private void ShowTemplates()
    {
        // BeginUpdate and EndUpdate hold off redrawing while the tree is rebuilt. Clear drops the
        // old nodes, so a reload does not duplicate them.
        treeViewTemplates.BeginUpdate();
        treeViewTemplates.Nodes.Clear();
        // Called only after _submodelManager has been assigned, which is why it is not
        // null-checked here.
        foreach (var mapping in _submodelManager.GetSubmodelMappings())
        {
            var templateNode = treeViewTemplates.Nodes.Add($"{mapping.Name} ({mapping.Id})");
            foreach (var info in mapping.MappingInfos)
            {
                // One child node per mapping entry, with variable, field and default value.
                templateNode.Nodes.Add($"{info.VariableName} -> {info.FieldName} (default: {info.DefaultValue})");
            }
        }
        treeViewTemplates.ExpandAll();
        treeViewTemplates.EndUpdate();
    }

    private void ShowProducts()
    {
        treeViewProducts.BeginUpdate();
        treeViewProducts.Nodes.Clear();
        // The placeholder product is shown too, so its skipped rows stay visible.
        foreach (var product in _products)
        {
            var productNode = treeViewProducts.Nodes.Add($"ID: {product.ID}, Name: {product.Name}, Type: {product.Type}");
            MarkInvalid(productNode, product.Validation);
            foreach (var submodel in product.Submodels)
            {
                // A submodel with no template shows an empty name, as in "Key (Template: )",
                // because a null in string interpolation prints as nothing.
                var submodelNode = productNode.Nodes.Add($"{submodel.Key} (Template: {submodel.Value.Template?.Name})");
                MarkInvalid(submodelNode, submodel.Value.Validation);
                foreach (var item in submodel.Value.Items.Values)
                {
                    submodelNode.Nodes.Add($"{item.Name} = {item.RawValue}");
                }
            }
        }
        treeViewProducts.ExpandAll();
        treeViewProducts.EndUpdate();
    }

    private static void MarkInvalid(TreeNode node, ValidationResult validation)
    {
        // A null validation, or any code other than Invalid, leaves the node unchanged.
        if (validation?.Code == ValidationCode.Invalid)
        {
            node.ForeColor = Color.Red;
            // Appends the reason to the node text, for example "ID: 7, Name: Pump, Type: X - "
            // followed by the description.
            node.Text += $" - {validation.Description}";
        }
    }
}
