/*
 * Reads products from a file path, merging them into an optional existing product list.
 */
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DataAccess
{
    public interface IDataImporter
    {
        List<Product> ImportData(string filePath, List<Product>? existingProducts = null);
    }
}
