/*
 * Checks a list of products and returns one ValidationSummary for them.
 */
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.ValidationService
{
    public interface IValidationService
    {
        ValidationSummary Validate(List<Product> products);
    }
}
