using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;
using Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.MnestixClient;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Tests;

/// <summary>
/// The stand-in server in-process, with the two clients built on its HttpClient.
/// </summary>
public class StandIn : WebApplicationFactory<Program>
{
    public const string ApiKey = "stand-in-api-key";

    public MnestixApiClient Mnestix(string apiKey = ApiKey) => new(CreateClient(), apiKey);

    public BasyxApiClient Basyx() => new(CreateClient(), ApiKey);

    public static string Base64Url(string id) => WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(id));
}
