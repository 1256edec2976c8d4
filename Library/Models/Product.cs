/*
 * Models a product tree held in memory: each product carries its submodels by key, and each
 * submodel carries its parsed items. Every level starts with an Ok validation result and an empty
 * description, which the validation pass may overwrite in place.
 */
namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models;

public class Product
{
    public string ID { get; set; }                        // Product ID from the Excel
    public string ParentId { get; set; }
    /// <summary>
    /// No initializer, so this stays null until a caller assigns a list.
    /// </summary>
    public List<Product> ChildProducts { get; set; }
    public string AasId { get; set; }
    public string AasShortId { get; set; }

    public string Name { get; set; }
    public string Type { get; set; }
    public string ImageUrl { get; set; }

    public Dictionary<string, Submodel> Submodels { get; set; } = [];
    /// <summary>
    /// The initializer runs for each instance, so each product gets its own result object and
    /// validation can change it without touching other products.
    /// </summary>
    public ValidationResult Validation { get; set; } = new() { Code = ValidationCode.Ok, Description = string.Empty };
}

public class Submodel
{
    public TemplateRef Template { get; set; } = new();
    public string AasId { get; set; }
    public string Name { get; set; }
    public Newtonsoft.Json.Linq.JToken FilledTemplate { get; set; }
    //Parsed items
    public Dictionary<string, SubmodelItem> Items { get; set; } = [];
    public ValidationResult Validation { get; set; } = new() { Code = ValidationCode.Ok, Description = string.Empty };
    /// <summary>
    /// ValidationService turns a true value into an Invalid result described as a duplicate.
    /// </summary>
    public bool IsDuplicate { get; set; } = false;
}

public class TemplateRef
{
    public string Id { get; set; }
    public string Name { get; set; }
}

public class SubmodelItem
{
    public string Name { get; set; }
    public string RawValue { get; set; }
    public object ConvertedValue { get; set; }  // after type conversion
    public ValidationResult Validation { get; set; } = new() { Code = ValidationCode.Ok, Description = string.Empty };
}

public class ValidationResult
{
    public ValidationCode Code { get; set; }
    public string Description { get; set; }
}
