/*
 * Outcome levels for a validation result: Ok, Invalid or Warning.
 */
namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.Models
{
    public enum ValidationCode
    {
        Ok,
        Invalid,
        Warning,
    }
}
