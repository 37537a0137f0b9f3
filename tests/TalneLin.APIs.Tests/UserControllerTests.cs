/*
 * Drives the user endpoints: status, register, login, listing and deleting users, and send-email
 * with its SignalR notification, plus the weather forecast endpoint. Every test here makes new
 * addresses from Guids, because all tests share one database for the factory's lifetime and
 * earlier rows stay. The send-email test also reads the stored MeshcalManagement row through a
 * scope of the app's own DbContext.
 */
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using TalneLin.APIs.DataProvider;
using Xunit;

namespace TalneLin.APIs.Tests
{
    [Collection("api")]
    public class UserControllerTests : ApiTest
    {
        public UserControllerTests(ApiFactory factory) : base(factory)
        {
        }

        /// <summary>
        /// A Guid in the local part keeps each address unused in the shared database.
        /// </summary>
        private static string NewEmail() => $"{Guid.NewGuid():N}@x.test";

        [Fact]
        public async Task StatusSaysRunning()
        {
            Assert.Equal("Running", await Client.GetStringAsync("/api/User/status"));
        }

        [Fact]
        public async Task RegisterRefusesAnEmptyOrKnownEmail()
        {
            var email = NewEmail();
            Assert.Equal("Success", await PostText("/api/User/register", new { userName = "ann", email, password = "pw" }));
            // Registering the same email again is refused with a plain-text message, and an empty
            // email gets a message of its own.
            Assert.Equal("Email already exists.", await PostText("/api/User/register", new { userName = "ann", email, password = "pw" }));
            Assert.Equal("Email is null.", await PostText("/api/User/register", new { userName = "ann", email = "", password = "pw" }));
        }

        [Fact]
        public async Task LoginChecksThePassword()
        {
            // A mixed-case address, sent unchanged to both register and login.
            var email = "Ann" + NewEmail();
            await PostText("/api/User/register", new { userName = "ann", email, password = "right" });

            var ok = JObject.Parse(await PostText("/api/User/login", new { email, password = "right" }));
            Assert.True((bool)ok["isSuccess"]);
            Assert.Equal("Success", (string)ok["message"]);
            var wrong = JObject.Parse(await PostText("/api/User/login", new { email, password = "wrong" }));
            Assert.False((bool)wrong["isSuccess"]);
            // A wrong password is reported as "User not exist".
            Assert.Equal("User not exist", (string)wrong["message"]);

            var noPassword = NewEmail();
            // An account registered with an empty password must not be able to log in, even with
            // the password the test tries here.
            await PostText("/api/User/register", new { userName = "bob", email = noPassword, password = "" });
            Assert.False((bool)JObject.Parse(await PostText("/api/User/login", new { email = noPassword, password = "TalneLinDemo123" }))["isSuccess"]);
        }

        [Fact]
        public async Task GetUsersListsTheOthersAndDeleteUserHidesOne()
        {
            var caller = NewEmail();
            var other = NewEmail();
            await PostText("/api/User/register", new { userName = "caller", email = caller, password = "pw" });
            await PostText("/api/User/register", new { userName = "other", email = other, password = "pw" });

            // get-users takes the caller's email and leaves that caller out of the list.
            var users = JArray.Parse(await PostText("/api/User/get-users", new { email = caller }));
            Assert.DoesNotContain(users, u => (string)u["email"] == caller);
            var otherUser = Assert.Single(users, u => (string)u["email"] == other);

            // delete-user answers its bool as text. For a known id it is true, and afterwards the
            // user is gone from the list and cannot log in. An unknown id gives false.
            Assert.Equal("true", await PostText("/api/User/delete-user", new { userId = (string)otherUser["userId"] }));
            users = JArray.Parse(await PostText("/api/User/get-users", new { email = caller }));
            Assert.DoesNotContain(users, u => (string)u["email"] == other);
            Assert.False((bool)JObject.Parse(await PostText("/api/User/login", new { email = other, password = "pw" }))["isSuccess"]);
            Assert.Equal("false", await PostText("/api/User/delete-user", new { userId = Guid.NewGuid() }));
        }

        [Fact]
        public async Task SendEmailStoresTheServerRowAndNotifiesTheHub()
        {
            // The hub client goes through the test server's handler because no real port is open.
            // Long polling needs only plain HTTP requests, which that handler can serve.
            var connection = new HubConnectionBuilder()
                .WithUrl(new Uri(Factory.Server.BaseAddress, "notificationhub"), options =>
                {
                    options.HttpMessageHandlerFactory = _ => Factory.Server.CreateHandler();
                    options.Transports = HttpTransportType.LongPolling;
                })
                .Build();
            // Completes with the first "notification" message; TrySetResult ignores any later
            // ones.
            var notification = new TaskCompletionSource<string>();
            connection.On<string>("notification", message => notification.TrySetResult(message));
            // Connected before the POST so the broadcast is not missed.
            await connection.StartAsync();
            var meshcalId = Guid.NewGuid();
            var (a, b) = (NewEmail(), NewEmail());

            // The response lists the invitees split from the ';'-separated text, in their original
            // order.
            var invitees = JArray.Parse(await PostText("/api/User/send-email", new
            {
                meshcalId,
                inviterName = "ann",
                inviterEmail = "ann@x.test",
                subjectTitle = "Planning",
                inviteeMails = $"{a};{b}",
                body = "Join with tokenString",
                data = "{}"
            }));

            Assert.Equal(new[] { a, b }, invitees.Select(x => (string)x));
            var mail = DeliveredTo(a);
            // One mail is addressed to both invitees.
            Assert.Equal(new[] { a, b }, mail.To.Mailboxes.Select(x => x.Address));
            // 'tokenString' in the body comes back as a JWT of three dot-separated base64url
            // parts.
            Assert.Matches(@"Join with eyJ[\w-]+\.[\w-]+\.[\w-]+ ", mail.HtmlBody);
            // Waits at most ten seconds. The hub message is JSON with PascalCase MeshcalId and
            // ListEmail.
            var message = JObject.Parse(await notification.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(meshcalId, (Guid)message["MeshcalId"]);
            Assert.Equal(new[] { a, b }, message["ListEmail"].Select(x => (string)x));
            // A new scope gives a DbContext from the app's own services to read the row the
            // request saved. Single also checks that only one row exists for this id.
            using var scope = Factory.Services.CreateScope();
            var row = scope.ServiceProvider.GetRequiredService<TalneLinDbContext>().MeshcalManagement.Single(x => x.MeshcalId == meshcalId);
            Assert.Equal(("server", "ann@x.test", "Planning"), (row.Type, row.Email, row.SubjectTitle));
            await connection.DisposeAsync();
        }

        [Fact]
        public async Task WeatherForecastGivesFiveDays()
        {
            // The forecast endpoint returns five entries.
            Assert.Equal(5, JArray.Parse(await Client.GetStringAsync("/WeatherForecast")).Count);
        }
    }
}
