using Microsoft.Extensions.Configuration;
using Microsoft.Graph;
using Microsoft.Graph.Auth;
using Microsoft.Identity.Client;
using System;

namespace TalneLin.APIs.Helper
{
    public static class OutlookCalendarHelper
    {
        /// <summary>
        /// A Graph client signed in as the application of the AzureAd settings in appsettings.json
        /// (environment variables such as AzureAd__ClientId take precedence).
        /// </summary>
        public static GraphServiceClient GetAuthenticatedClient()
        {
            var config = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .AddEnvironmentVariables()
                .Build();
            var confidentialClientApplication = ConfidentialClientApplicationBuilder
                .Create(config["AzureAd:ClientId"])
                .WithTenantId(config["AzureAd:TenantId"])
                .WithClientSecret(config["AzureAd:ClientSecret"])
                .Build();
            var authProvider = new ClientCredentialProvider(confidentialClientApplication,
                "https://graph.microsoft.com/.default");
            return new GraphServiceClient(authProvider);
        }
    }
}
