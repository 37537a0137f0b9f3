/*
 * Runs the Google and Outlook calendar endpoints end to end. Google requests reach the in-memory
 * CalendarService, which refuses any request without a non-empty access token. Outlook requests
 * are answered from a JSON mailbox file that each test writes and points GRAPH_STANDIN_MAILBOX at;
 * the file is read again on every request.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace TalneLin.APIs.Tests
{
    [Collection("api")]
    public class CalendarTests : ApiTest
    {
        public CalendarTests(ApiFactory factory) : base(factory)
        {
        }

        /// <summary>
        /// Parses the body as JSON without checking the status code.
        /// </summary>
        private async Task<JToken> PostJson(string path, object body) => JToken.Parse(await PostText(path, body));

        /// <summary>
        /// The file and the process-wide variable are shared by all tests, which relies on the
        /// assembly running them one at a time.
        /// </summary>
        private void Mailbox(string json)
        {
            var path = Path.Combine(Factory.Folder, "mailbox.json");
            File.WriteAllText(path, json);
            Environment.SetEnvironmentVariable("GRAPH_STANDIN_MAILBOX", path);
        }

        [Fact]
        public async Task GoogleAuthenNeedsAToken()
        {
            var ok = await PostJson("/api/GoogleCalendar/google-authen", new { accessToken = "token-1" });
            Assert.Equal((true, "Successful"), ((bool)ok["isSuccess"], (string)ok["message"]));
            // An empty body carries no access token, and the test expects Failed for it.
            var failed = await PostJson("/api/GoogleCalendar/google-authen", new { });
            Assert.Equal((false, "Failed"), ((bool)failed["isSuccess"], (string)failed["message"]));
        }

        [Fact]
        public async Task GoogleGetCalendarCreatesTheEvent()
        {
            // Start and end are sent as text without an offset. The assertions compare them with
            // DateTime values of the same clock time.
            var request = new { accessToken = "token-1", summary = "Review", start = "2026-12-20T10:00:00", end = "2026-12-20T10:30:00" };

            var first = await PostJson("/api/GoogleCalendar/get-calendar", request);
            var second = await PostJson("/api/GoogleCalendar/get-calendar", request);

            Assert.Equal("Review", (string)first["summary"]);
            // The response keeps the Event shape, with each time under start.dateTime or
            // end.dateTime.
            Assert.Equal(new DateTime(2026, 12, 20, 10, 0, 0), (DateTime)first["start"]["dateTime"]);
            Assert.Equal(new DateTime(2026, 12, 20, 10, 30, 0), (DateTime)first["end"]["dateTime"]);
            Assert.False(string.IsNullOrEmpty((string)first["id"]));
            // CalendarService gives every inserted event a new Guid id, so two identical requests
            // must get two different ids.
            Assert.NotEqual((string)first["id"], (string)second["id"]);
        }

        [Fact]
        public async Task OutlookAuthenNeedsAUserInTheMailbox()
        {
            // A "me" object lets GET /me return a user. With "{}" the lookup finds no node and
            // GetAsync returns null, which the test expects to be reported as Failed.
            Mailbox("{\"me\": {\"displayName\": \"Ann\"}}");
            var ok = await PostJson("/api/OutlookCalendar/outlook-authen", new { });
            Assert.Equal((true, "Successful"), ((bool)ok["isSuccess"], (string)ok["message"]));

            Mailbox("{}");
            var failed = await PostJson("/api/OutlookCalendar/outlook-authen", new { });
            Assert.Equal((false, "Failed"), ((bool)failed["isSuccess"], (string)failed["message"]));
        }

        [Fact]
        public async Task OutlookGetCalendarListsTheMailboxCalendars()
        {
            // GET /me/calendars walks "me" and then "calendars" in the file and returns that
            // array.
            Mailbox("{\"me\": {\"calendars\": [{\"id\": \"c1\", \"name\": \"Work\"}, {\"id\": \"c2\", \"name\": \"Home\"}]}}");

            var calendars = await PostJson("/api/OutlookCalendar/get-calendar", new { });

            // Compared as compact JSON, so the order must be kept and only id and name may come
            // back for each calendar.
            Assert.Equal("[{\"id\":\"c1\",\"name\":\"Work\"},{\"id\":\"c2\",\"name\":\"Home\"}]", calendars.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
