/*
 * Runs ProductDataIngestionLogic.IngestProductAsync against the StandIn fixture's server, on
 * products loaded from workbooks through ExcelDataImporter and linked by
 * NestedDataBuilder.BuildProductHierarchy. The first test ingests a child and then its parent
 * twice. It checks that the second run keeps every shell and submodel id while updating values,
 * and that only the parent gains a bill-of-material submodel that names the child's shell. The
 * other tests check that an unknown template name stops ingestion, and that a default thumbnail is
 * set only when the image URL answers with an image content type.
 */
using System.Net;
using System.Net.Sockets;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DataAccess;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DppGeneration;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DppGeneration.Helper;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.TemplateManagement;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Tests;

public class SaveDppTests(StandIn standIn) : IClassFixture<StandIn>
{
    private readonly SubmodelManager _manager = new(Workbooks.TemplatesJson);

    /// <summary>
    /// Each product row gets one Mechanics row using TemplateA, or TemplateC for P9; Length is the
    /// id plus "00" (P1 gives "P100") and Width is always "50".
    /// </summary>
    private List<Product> Load(params string[][] products) => new ExcelDataImporter(_manager.GetTemplateNameToIdMap()).ImportData(Workbooks.Write(
        ("products", [["id", "name", "parentid", "imageurl"], .. products]),
        ("Mechanics", [["id", "template", "Length", "Width"], .. products.Select(p => new[] { p[0], p[0] == "P9" ? "TemplateC" : "TemplateA", p[0] + "00", "50" })])));

    /// <summary>
    /// Each call builds fresh clients on the shared fixture.
    /// </summary>
    private async Task Ingest(Product product) =>
        await new ProductDataIngestionLogic().IngestProductAsync(product, standIn.Mnestix(), standIn.Basyx(), _manager);

    [Fact]
    public async Task SaveDpp_UploadsChildThenParent_WithBillOfMaterial_AndUpdatesOnTheNextRun()
    {
        var products = Load(["P1", "Parent", "", ""], ["P2", "Child", "P1", ""]);
        NestedDataBuilder.BuildProductHierarchy(products);
        var (parent, child) = (products[0], products[1]);
        var basyx = standIn.Basyx();

        // Lists each product's shell id followed by its submodel ids, so one string comparison
        // shows whether any id changed between runs.
        string Ids() => string.Join(";", products.SelectMany(p => p.Submodels.Values.Select(s => s.AasId).Prepend(p.AasId)));
        string? firstRunIds = null;

        foreach (var length in new[] { "100", "150" })
        {
            child.Submodels["Mechanics"].Items["length"].RawValue = length;
            // The child goes first so its AasId is set by the time the parent's bill of material,
            // which lists child shell ids, is written.
            await Ingest(child);
            await Ingest(parent);
            // The first run fixes the ids; the second run with length 150 must reuse them all.
            firstRunIds ??= Ids();
            Assert.Equal(firstRunIds, Ids());

            foreach (var product in products)
            {
                var shell = await basyx.GetAasByIdAsync(product.AasId);
                // The shell's submodel references must match the product's submodels in order,
                // including the parent's bill of material.
                Assert.Equal(product.Submodels.Values.Select(s => s.AasId), shell["submodels"].Select(r => (string)r["keys"][0]["value"]));
                var mechanics = await basyx.GetSubmodelAsync(product.Submodels["Mechanics"].AasId);
                // The length read back follows RawValue, so it shows the value of the current run.
                Assert.Equal((product.Submodels["Mechanics"].Items["length"].RawValue, "50", "Mechanics", "Instance"), ((string)mechanics["submodelElements"][0]["value"],
                    (string)mechanics["submodelElements"][1]["value"], (string)mechanics["idShort"], (string)mechanics["kind"]));
            }
            var bom = await basyx.GetSubmodelAsync(parent.Submodels[ConfigConstants.ReservedBomName].AasId);
            Assert.Equal(child.AasId, (string)bom["statements"][0]["statements"].Single()["globalAssetId"]);
            // The child has no children of its own and so gets no bill of material.
            Assert.False(child.Submodels.ContainsKey(ConfigConstants.ReservedBomName));
        }
    }

    [Fact]
    public async Task SaveDpp_RejectsAnUnknownTemplate()
    {
        var product = Load(["P9", "Unknown", "", ""]).Single();
        // TemplateC is not in the map, so ingestion throws a plain Exception naming the template.
        Assert.Equal("No submodel found for key 'TemplateC'.", (await Assert.ThrowsAsync<Exception>(() => Ingest(product))).Message);
    }

    [Fact]
    public async Task SaveDpp_SetsTheThumbnailOnlyForAnImage()
    {
        // Binding port 0 lets the system pick a free port, which is released again before use.
        static int FreePort()
        {
            using var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
        var port = FreePort();
        using var images = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        images.Start();
        // Nothing listens on a second free port, so an image there cannot be reached.
        var closedPort = FreePort();
        // Answers each request with an empty body, typed image/png when the path ends in .png and
        // text/html otherwise.
        _ = Task.Run(async () =>
        {
            while (images.IsListening)
            {
                var context = await images.GetContextAsync();
                context.Response.ContentType = context.Request.Url!.AbsolutePath.EndsWith(".png") ? "image/png" : "text/html";
                context.Response.Close();
            }
        });

        var products = Load(["P1", "Image", "", $"http://127.0.0.1:{port}/p1.png"], ["P2", "Page", "", $"http://127.0.0.1:{port}/p2.html"],
            ["P3", "Unreachable", "", $"http://127.0.0.1:{closedPort}/p3.png"]);
        NestedDataBuilder.BuildProductHierarchy(products);
        foreach (var product in products)
        {
            await Ingest(product);
        }

        var thumbnail = (await standIn.Basyx().GetAasByIdAsync(products[0].AasId))["assetInformation"]["defaultThumbnail"];
        Assert.Equal(("image/png", products[0].ImageUrl), ((string)thumbnail["contentType"], (string)thumbnail["path"]));
        Assert.Null((await standIn.Basyx().GetAasByIdAsync(products[1].AasId))["assetInformation"]["defaultThumbnail"]);
        var unreachable = await standIn.Basyx().GetAasByIdAsync(products[2].AasId);
        Assert.Null(unreachable["assetInformation"]["defaultThumbnail"]);
        // An unreachable image does not stop ingestion: the shell still gets its Mechanics
        // submodel, only without a thumbnail.
        Assert.Equal(products[2].Submodels["Mechanics"].AasId, (string)Assert.Single(unreachable["submodels"])["keys"][0]["value"]);
        Assert.Contains(await standIn.Mnestix().GetAasListEntriesAsync(), e => e.AasId == products[0].AasId && e.ThumbnailUrl == products[0].ImageUrl);
    }
}
