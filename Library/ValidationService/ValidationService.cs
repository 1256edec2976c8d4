/*
 * Walks every product, its submodels and their items in one pass, counting each level into one
 * shared ValidationSummary. Invalid results are written straight onto the products and submodels
 * it checks, while items are only counted.
 */
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.ValidationService;

/// <summary>
/// Contains methods to validate a list of products.
/// </summary>
public class ValidationService : IValidationService
{
    /// <summary>
    /// An empty list returns a summary with every count at zero, and a null list throws when the
    /// loop starts.
    /// </summary>
    public ValidationSummary Validate(List<Product> products)
    {
        var summary = new ValidationSummary();

        foreach (var prod in products)
        {
            ValidateProduct(prod, summary);

            foreach (var subEntry in prod.Submodels)
            {
                var sub = subEntry.Value;
                ValidateSubmodel(sub, summary);

                foreach (var itemEntry in sub.Items)
                {
                    var item = itemEntry.Value;
                    ValidateSubmodelItem(item, summary);
                }
            }
        }

        return summary;
    }

    private void ValidateProduct(Product product, ValidationSummary summary)
    {
        // Every product counts toward the total; only a blank ID marks it invalid and overwrites
        // its description.
        summary.TotalProducts++;

        // Check for missing product ID
        if (string.IsNullOrWhiteSpace(product.ID))
        {
            product.Validation.Code = ValidationCode.Invalid;
            product.Validation.Description = "Missing or empty product ID.";
            summary.InvalidProducts++;
        }
    }

    private void ValidateSubmodel(Submodel submodel, ValidationSummary summary)
    {
        summary.TotalSubmodels++;

        // Check for missing template name

        if (string.IsNullOrWhiteSpace(submodel.Template.Id))
        {
            submodel.Validation.Code = ValidationCode.Invalid;
            submodel.Validation.Description = "Missing template ID field.";
        }

        // Both checks may fire; this one runs second, so its description is the one kept when the
        // id and the name are both missing.
        if (string.IsNullOrWhiteSpace(submodel.Template.Name))
        {
            submodel.Validation.Code = ValidationCode.Invalid;
            submodel.Validation.Description = "Missing template name field.";
        }

        // Increment invalid submodels count if the submodel is marked as invalid
        if (submodel.Validation.Code != ValidationCode.Ok)
        {
            summary.InvalidSubmodels++;
        }

        // A duplicate already counted as invalid above is not counted twice, but its description
        // is still replaced. Example: a missing name plus a duplicate adds one invalid submodel,
        // and its description reads "Duplicate submodel."
        if (submodel.IsDuplicate)
        {
            if (submodel.Validation.Code == ValidationCode.Ok)
            {
                summary.InvalidSubmodels++;
            }
            submodel.Validation.Code = ValidationCode.Invalid;
            submodel.Validation.Description = "Duplicate submodel.";
        }
    }

    private void ValidateSubmodelItem(SubmodelItem item, ValidationSummary summary)
    {
        // Items only add to the total; no check here changes their validation.
        summary.TotalItems++;
    }
}

/// <summary>
/// Counters filled by Validate: each total counts every object visited, and the invalid counts
/// follow the rules of the checks above.
/// </summary>
public class ValidationSummary
{
    public int TotalProducts { get; set; }
    public int InvalidProducts { get; set; }

    public int TotalSubmodels { get; set; }
    public int InvalidSubmodels { get; set; }

    public int TotalItems { get; set; }
    public int InvalidItems { get; set; }
    public List<string> Messages { get; set; } = [];
}
