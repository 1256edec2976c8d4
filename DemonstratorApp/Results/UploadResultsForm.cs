/*
 * Shows the outcome of an upload as a tree: one root, one node per product coloured by status, a
 * child node per submodel result, and a BOM branch listing child products. The list passed to the
 * constructor is stored and only read. The tree is built in the Load handler, which then expands
 * every node and wires a right-click context menu. Right-clicking selects the node under the
 * cursor, so both copy actions work on that node. Copying an AAS ID parses it back out of the
 * displayed text, climbing to ancestors when the node itself holds none.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient.Models;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;
using static Zenmetor.AAS.Mnestix.EtlDemonstrator.DemonstratorApp.MainForm;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.DemonstratorApp.Results;

public partial class UploadResultsForm : Form
{
    /// <summary>
    /// Product results as given; the list itself is never null after construction, though its
    /// entries and their Response may be.
    /// </summary>
    private readonly List<ProductUploadResult> _results;

    // Context menu for node text copy
    private ContextMenuStrip _nodeContextMenu;

    /// <summary>
    /// Characters that end an extracted id token: space and tab.
    /// </summary>
    private static readonly char[] _splitSeparators = new char[] { ' ', '\t' };

    public UploadResultsForm(List<ProductUploadResult> results)
    {
        InitializeComponent();
        // A null list becomes empty, so the tree then shows only the Upload Results root.
        _results = results ?? new List<ProductUploadResult>();
    }

    private void UploadResultsForm_Load(object sender, EventArgs e)
    {
        // The tree is filled before it is expanded; the context menu and click handler are created
        // here, after the designer controls exist.
        PopulateTree();
        treeViewResults.ExpandAll();

        // Context menu
        _nodeContextMenu = new ContextMenuStrip();
        _nodeContextMenu.Items.Add("Copy Node Text", null, (s, ea) => CopySelectedNodeText());
        _nodeContextMenu.Items.Add("Copy AAS ID", null, (s, ea) => CopySelectedAasId());

        treeViewResults.NodeMouseClick += TreeViewResults_NodeMouseClick;
    }

    private void TreeViewResults_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            // A right click does not move the TreeView selection by itself, so the node is
            // selected here and the copy actions then read the clicked node.
            treeViewResults.SelectedNode = e.Node;
            _nodeContextMenu?.Show(treeViewResults, e.Location);
        }
    }

    // Build a tree that displays results by product -> responses -> children (if present).
    private void PopulateTree()
    {
        // BeginUpdate suspends redrawing while many nodes are added; the finally block pairs it
        // with EndUpdate even if building throws.
        treeViewResults.BeginUpdate();
        try
        {
            // Clearing first means a repeated call rebuilds the tree instead of appending a second
            // copy.
            treeViewResults.Nodes.Clear();

            var root = new TreeNode("Upload Results");
            treeViewResults.Nodes.Add(root);

            foreach (var pr in _results)
            {
                if (pr == null)
                {
                    continue;
                }

                var product = pr?.ProductRef;
                var aasId = product?.AasId;
                var thumbnailInfo = string.IsNullOrWhiteSpace(product?.ImageUrl) ? "" : $"Thumbnail: {product.ImageUrl}";

                // Determine overall product status prefix
                var productStatusPrefix = string.Empty;
                Color productForeColor = Color.Black;
                // A product turns green with an [OK] prefix when at least one submodel result
                // succeeded; with no response, no results or only failures it stays black and
                // unprefixed.
                if (pr.Response != null)
                {
                    if (pr.Response.Results != null && pr.Response.Results.Any(r => r != null && r.Success))
                    {
                        productStatusPrefix = "[OK] ";
                        productForeColor = Color.Green;
                    }
                }

                // Example: id P1, name Product One, AasId urn:a, at least one success and no image
                // gives [OK] Product P1 ("Product One") -> AAS ID: urn:a followed by a trailing
                // space where the thumbnail part would go.
                var productNodeText = $"{productStatusPrefix}Product {pr.ProductId} (\"{pr.ProductName}\") -> AAS ID: {aasId} {thumbnailInfo}";
                var productNode = new TreeNode(productNodeText)
                {
                    ForeColor = productForeColor
                };
                root.Nodes.Add(productNode);

                var resp = pr?.Response;
                if (resp != null && resp.Results != null)
                {
                    foreach (var r in resp.Results)
                    {
                        // Each result becomes one child node: a success shows the generated
                        // submodel id, a failure shows its message and is drawn in red.
                        var text = r.Success
                            ? $"[OK] Template: {r.TemplateId}, SubmodelId: {r.GeneratedSubmodelId}"
                            : $"[FAIL] Template: {r.TemplateId}, Err: {r.Message}";

                        var responseNode = new TreeNode(text);
                        if (!r.Success)
                        {
                            responseNode.ForeColor = Color.Red;
                        }
                        productNode.Nodes.Add(responseNode);
                    }
                }

                // Add BOM node if product has children
                product = pr.ProductRef;
                // The BOM branch is added only when the product has at least one child; each child
                // is labelled by Name, or by ID when Name is blank or whitespace.
                if (product?.ChildProducts != null && product.ChildProducts.Any())
                {
                    var bomNode = new TreeNode("BOM");
                    productNode.Nodes.Add(bomNode);
                    foreach (var child in product.ChildProducts)
                    {
                        var childName = string.IsNullOrWhiteSpace(child.Name) ? child.ID : child.Name;
                        var childNode = new TreeNode($"Child: {childName} -> AasID: {child.AasId}");
                        bomNode.Nodes.Add(childNode);
                    }
                }
            }
            root.Expand();
        }
        finally
        {
            treeViewResults.EndUpdate();
        }
    }

    // Refresh a single product node so UI shows newly added submodels/responses.
    private void RefreshProductNode(ProductUploadResult pr, TreeNode productNode)
    {
        // Rebuilds one product node in place from the current result, using the same text and
        // colour rules as PopulateTree, except that the product line carries no thumbnail part; it
        // does nothing when either argument is null.
        if (pr == null || productNode == null)
        {
            return;
        }

        // Clear children and re-add current responses and BOM entries.
        productNode.Nodes.Clear();

        var resp = pr.Response;
        var productStatusPrefix = string.Empty;
        Color productForeColor = Color.Black;
        if (resp != null)
        {
            if (resp.Results != null && resp.Results.Any(r => r != null && r.Success))
            {
                productStatusPrefix = "[OK] ";
                productForeColor = Color.Green;
            }
        }

        var product = pr.ProductRef;
        var aasId = product?.AasId;
        // update product node text to reflect possible new aasId or status
        productNode.Text = $"{productStatusPrefix}Product {pr.ProductId} (\"{pr.ProductName}\") -> AAS ID: {aasId}";
        productNode.ForeColor = productForeColor;

        if (resp != null && resp.Results != null)
        {
            foreach (var r in resp.Results)
            {
                var text = r.Success
                    ? $"[OK] Template: {r.TemplateId}, SubmodelId: {r.GeneratedSubmodelId}"
                    : $"[FAIL] Template: {r.TemplateId}, Err: {r.Message}";

                var responseNode = new TreeNode(text);
                if (!r.Success)
                {
                    responseNode.ForeColor = Color.Red;
                }
                productNode.Nodes.Add(responseNode);
            }
        }

        product = pr.ProductRef;
        if (product?.ChildProducts != null && product.ChildProducts.Any())
        {
            var bomNode = new TreeNode("BOM");
            productNode.Nodes.Add(bomNode);
            foreach (var child in product.ChildProducts)
            {
                var childName = string.IsNullOrWhiteSpace(child.Name) ? child.ID : child.Name;
                var childNode = new TreeNode($"Child: {childName} -> AasID: {child.AasId}");
                bomNode.Nodes.Add(childNode);
            }
        }
    }

    // Copy the full text of the selected node (uses the visible node text which contains AAS id)
    private void CopySelectedNodeText()
    {
        var node = treeViewResults.SelectedNode;
        if (node == null)
        {
            return;
        }

        try
        {
            // Clipboard access can fail while another process holds the clipboard; such failures
            // are swallowed so the menu action never throws.
            Clipboard.SetText(node.Text);
        }
        catch
        {
            // ignore clipboard errors
        }
    }

    // Attempt to extract an AAS id from the selected node text and copy it.
    // If not found, walks up the parent chain to find an ancestor with an AAS id.
    private void CopySelectedAasId()
    {
        var node = treeViewResults.SelectedNode;
        if (node == null)
        {
            return;
        }

        // Example: on a [FAIL] Template response node no marker matches, so the loop tries the
        // product node above it and copies its id; on the Upload Results root nothing matches and
        // nothing is copied.
        string aasId = TryExtractAasIdFromNode(node);
        if (aasId == null)
        {
            // search ancestors
            var parent = node.Parent;
            // The walk stops at the first node that yields any non-null string, even an empty one.
            while (parent != null && aasId == null)
            {
                aasId = TryExtractAasIdFromNode(parent);
                parent = parent.Parent;
            }
        }

        // An empty result, as from a product or child whose AasId is null, reaches this check and
        // copies nothing.
        if (!string.IsNullOrWhiteSpace(aasId))
        {
            try
            {
                Clipboard.SetText(aasId);
            }
            catch
            {
                // ignore clipboard errors
            }
        }
    }

    // Try to parse an AAS id from a tree node's visible text.
    // Expected formats: "... -> AAS ID: <id>" or "... AasId: <id>" or "Child: name -> AasID: <id>"
    private string TryExtractAasIdFromNode(TreeNode node)
    {
        if (node == null)
        {
            return null;
        }

        var text = node.Text ?? string.Empty;

        // common markers
        var markers = new[] { "AAS ID:", "AasId:", "AasId" };
        foreach (var marker in markers)
        {
            // Markers are tried in order and matched ignoring case, so AasID: on child nodes
            // matches AasId:; the first marker found decides the result.
            var idx = text.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            if (idx >= 0)
            {
                // Worked example: for Product P1 ("X") -> AAS ID: urn:a Thumbnail: ..., the text
                // after the marker trims to urn:a Thumbnail: ..., and splitting yields urn:a as
                // the first token.
                var candidate = text.Substring(idx + marker.Length).Trim();
                // Remove trailing text such as the thumbnail part
                var tokens = candidate.Split(_splitSeparators, StringSplitOptions.RemoveEmptyEntries);
                // When nothing follows the marker there are no tokens and the empty candidate is
                // returned, not null.
                return tokens.FirstOrDefault() ?? candidate;
            }
        }

        return null;
    }

    // Returns true if all ProductUploadResult entries have a non-null Response.
    private bool AllResultsPresent()
    {
        // A null or empty list counts as complete; null entries are skipped, and the first entry
        // without a Response makes the answer false.
        if (_results == null || !_results.Any())
        {
            return true;
        }

        foreach (var pr in _results)
        {
            if (pr == null)
                continue;
            if (pr.Response == null)
                return false;
        }

        return true;
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // The context menu is created in code and is not in the designer components container, so
        // it is disposed here when the form closes.
        base.OnFormClosing(e);
        try
        {
            _nodeContextMenu?.Dispose();
        }
        catch { }
    }
}
