/*
 * Builds a Microsoft Graph client on each request from the AzureAd client id, tenant id and client
 * secret in configuration. The actions share no state beyond the injected IConfiguration.
 * get-calendar returns the calendars of the Graph "me" resource, and outlook-authen reads that
 * resource with a forced token refresh and reports only whether something came back. GetMeAsync
 * makes the same read through a client supplied by OutlookCalendarHelper.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Microsoft.Graph;
using TalneLin.Models;
using Microsoft.Identity.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Graph.Auth;
using TalneLin.APIs.Helper;

namespace TalneLin.APIs.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class OutlookCalendarController : Controller
    {
        private readonly IConfiguration _config;

        public OutlookCalendarController(IConfiguration config)
        {
            _config = config;
        }

        [HttpPost("get-calendar")]
        public async Task<IActionResult> OutlookCalendar([FromBody] GoogleCalendar request)
        {
            try
            {
                // A new confidential client application is built on every call, so configuration
                // is read afresh each time.
                var confidentialClientApplication = ConfidentialClientApplicationBuilder
                    .Create(_config["AzureAd:ClientId"])
                    .WithTenantId(_config["AzureAd:TenantId"])
                    .WithClientSecret(_config["AzureAd:ClientSecret"])
                    .Build();

                // The .default scope requests whatever Graph permissions are granted to the
                // application registration, as the client-credential flow requires.
                var authProvider = new ClientCredentialProvider(confidentialClientApplication,
                    "https://graph.microsoft.com/.default");

                var graphClient = new GraphServiceClient(authProvider);

                var result = await graphClient.Me.Calendars.Request().GetAsync();
                return Ok(result);
            }
            catch (Exception)
            {
                // The catch only rethrows, so any token or Graph error reaches ASP.NET Core
                // unchanged.
                throw;
            }

        }

        [HttpPost("outlook-authen")]
        public async Task<IActionResult> OutlookAuthenticate([FromBody] GoogleCalendar request)
        {
            var confidentialClientApplication = ConfidentialClientApplicationBuilder
                    .Create(_config["AzureAd:ClientId"])
                    .WithAuthority($"https://login.microsoftonline.com/{_config["AzureAd:TenantId"]}/v2.0", true)
                    .WithClientSecret(_config["AzureAd:ClientSecret"])
                    .Build();

            var authProvider = new ClientCredentialProvider(confidentialClientApplication,
                "https://graph.microsoft.com/.default");           

            var graphClient = new GraphServiceClient(authProvider);
            // WithForceRefresh(true) makes the provider fetch a new token instead of using a
            // cached one, so this call checks that the credentials still work.
            var result = await graphClient.Me
                                          .Request()
                                          .WithForceRefresh(true)
                                          .GetAsync();
            // Both outcomes are returned as HTTP 200. An exception from the Graph call is not
            // caught here and propagates to the caller.
            if (result != null)
            {
                var response = new Response()
                {
                    IsSuccess = true,
                    Message = "Successful"
                };
                return Ok(response);
            }
            var response1 = new Response()
            {
                IsSuccess = false,
                Message = "Failed"
            };

            return Ok(response1);

        }

        // Get the current user
        public static async Task<Microsoft.Graph.User> GetMeAsync()
        {
            try
            {
                // The client comes from OutlookCalendarHelper already authenticated. This static
                // method does not use the controller's configuration.
                var graphClient = OutlookCalendarHelper.GetAuthenticatedClient();
                var me = await graphClient.Me.Request().GetAsync();
                if (me != null)
                {
                    return me;
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }  
        }


    }
}
