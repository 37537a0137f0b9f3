// Stand-in for Microsoft.Graph.Auth's ClientCredentialProvider, which is not served here.
// Microsoft's sign-in is not rebuilt: each request is marked as the application's by its client
// id, and nothing is asked of Microsoft.
using Microsoft.Identity.Client;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Microsoft.Graph.Auth
{
    public class ClientCredentialProvider : IAuthenticationProvider
    {
        private readonly IConfidentialClientApplication _clientApplication;

        public ClientCredentialProvider(IConfidentialClientApplication clientApplication, string scope)
        {
            _clientApplication = clientApplication;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _clientApplication.AppConfig.ClientId);
            return Task.CompletedTask;
        }
    }
}
