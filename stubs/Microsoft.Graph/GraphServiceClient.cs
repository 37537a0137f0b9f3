// Stand-in for Microsoft.Graph 3.x, which cannot be had here, and for the Microsoft Graph service
// behind it. It holds only the members TalneLin.APIs calls. Each request is built and handed to the
// authentication provider, refused when the provider did not authenticate it, and answered from
// the mailbox JSON file that the environment variable GRAPH_STANDIN_MAILBOX names: GET /me is its
// "me" object, GET /me/calendars that object's "calendars" array.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class GraphServiceClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider;
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public UserRequestBuilder Me => new UserRequestBuilder(this, "me");

        internal async Task<T> GetAsync<T>(string path)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "https://graph.microsoft.com/v1.0/" + path);
            await AuthenticationProvider.AuthenticateRequestAsync(request);
            if (request.Headers.Authorization == null)
            {
                throw new HttpRequestException("401 Unauthorized: the request was not authenticated", null, HttpStatusCode.Unauthorized);
            }
            var node = JsonNode.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("GRAPH_STANDIN_MAILBOX")));
            foreach (var segment in path.Split('/'))
            {
                node = node?[segment];
            }
            return node == null ? default : node.Deserialize<T>(JsonSerializerOptions.Web);
        }
    }

    public class GraphRequestBuilder<T>
    {
        protected readonly GraphServiceClient Client;
        protected readonly string Path;

        public GraphRequestBuilder(GraphServiceClient client, string path)
        {
            Client = client;
            Path = path;
        }

        public GraphRequest<T> Request() => new GraphRequest<T>(Client, Path);
    }

    public class UserRequestBuilder : GraphRequestBuilder<User>
    {
        public UserRequestBuilder(GraphServiceClient client, string path) : base(client, path)
        {
        }

        public GraphRequestBuilder<List<Calendar>> Calendars => new GraphRequestBuilder<List<Calendar>>(Client, Path + "/calendars");
    }

    public class GraphRequest<T>
    {
        private readonly GraphServiceClient _client;
        private readonly string _path;

        public GraphRequest(GraphServiceClient client, string path)
        {
            _client = client;
            _path = path;
        }

        /// <summary>
        /// No token is cached here, so each request is signed anew whatever forceRefresh says.
        /// </summary>
        public GraphRequest<T> WithForceRefresh(bool forceRefresh) => this;

        public Task<T> GetAsync() => _client.GetAsync<T>(_path);
    }

    public class User
    {
    }

    public class Calendar
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public Recipient Organizer { get; set; }
        public DateTimeTimeZone Start { get; set; }
        public DateTimeTimeZone End { get; set; }
    }

    public class Recipient
    {
        public EmailAddress EmailAddress { get; set; }
    }

    public class EmailAddress
    {
        public string Name { get; set; }
    }

    public class DateTimeTimeZone
    {
        public string DateTime { get; set; }
    }
}
