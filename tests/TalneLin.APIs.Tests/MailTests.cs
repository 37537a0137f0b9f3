/*
 * Checks the mail the meshcal endpoints send, read back as .eml files from the SMTP server's
 * folder. A send-email call first stores the meshcal's server row with its subject. After that,
 * meshcal-client mails the scheduler one link per free slot, and meshcal-client-free mails the
 * inviter. Without a server row, meshcal-client falls back to a default subject and
 * meshcal-client-free answers 404 with a logged error.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace TalneLin.APIs.Tests
{
    [Collection("api")]
    public class MailTests : ApiTest
    {
        public MailTests(ApiFactory factory) : base(factory)
        {
        }

        /// <summary>
        /// Two free slots, each shown as a 30-minute range in the mail: 10:00 gives 10:00 - 10:30
        /// and 14:30 gives 14:30 - 15:00.
        /// </summary>
        private static object ClientRequest(Guid meshcalId, string schedulerEmail) => new
        {
            meshcalId,
            userName = "carl",
            email = "carl@x.test",
            data = "{}",
            schedulerEmail,
            scheduleFrees = new[] { "2026-12-20T10:00:00", "2026-12-20T14:30:00" }
        };

        /// <summary>
        /// Fails the test on a non-success status, so later steps can count on a stored server row.
        /// </summary>
        private async Task SendEmail(Guid meshcalId, string inviterEmail, string subjectTitle)
        {
            var response = await Post("/api/User/send-email", new
            {
                meshcalId,
                inviterName = "ann",
                inviterEmail,
                subjectTitle,
                inviteeMails = "a@x.test",
                body = "tokenString",
                data = "{}"
            });
            response.EnsureSuccessStatusCode();
        }

        [Fact]
        public async Task MeshcalClientMailsTheSchedulerOneLinkPerSlot()
        {
            var meshcalId = Guid.NewGuid();
            await SendEmail(meshcalId, "ann@x.test", "Ann's plan");
            // The apostrophe checks that the name is HTML-encoded in the greeting and URL-encoded
            // in the link. The Guid makes the address unique, so DeliveredTo matches exactly one
            // mail.
            var scheduler = $"o'sched{Guid.NewGuid():N}@x.test";

            Assert.Equal("Success", await PostText("/api/User/meshcal-client", ClientRequest(meshcalId, scheduler)));

            var mail = DeliveredTo(scheduler);
            Assert.Equal("Ann's plan", mail.Subject);
            // The greeting uses the scheduler address up to the '@'.
            Assert.Contains($"Hello {WebUtility.HtmlEncode(scheduler.Split('@')[0])},", mail.HtmlBody);
            // The link carries end and start as query values and the subject with the apostrophe
            // as %27 and spaces as '+'. It ends with a single quote that closes the href.
            Assert.Contains($"?enddt=2026-12-20T10:30:00&startdt=2026-12-20T10:00:00&subject=Ann%27s+plan&to={WebUtility.UrlEncode(scheduler)}'", mail.HtmlBody);
            Assert.Contains("10:00 - 10:30", mail.HtmlBody);
            Assert.Contains("14:30 - 15:00", mail.HtmlBody);
            // Exactly two anchors, one per free slot.
            Assert.Equal(2, mail.HtmlBody.Split("<a href=").Length - 1);
            Assert.Contains("<svg", mail.HtmlBody);
        }

        [Fact]
        public async Task MeshcalClientWithoutServerRowUsesTheDefaultSubject()
        {
            // No send-email call comes first, so no server row exists for this new id.
            var scheduler = $"sched{Guid.NewGuid():N}@x.test";

            await Post("/api/User/meshcal-client", ClientRequest(Guid.NewGuid(), scheduler));

            Assert.Equal("Meshcal Schedule", DeliveredTo(scheduler).Subject);
        }

        [Fact]
        public async Task MeshcalClientFreeMailsTheInviter()
        {
            var meshcalId = Guid.NewGuid();
            // A unique inviter address, so only this test's mail matches it.
            var inviter = $"ann{Guid.NewGuid():N}@x.test";
            await SendEmail(meshcalId, inviter, "Ann's retro");

            Assert.Equal("Success", await PostText("/api/User/meshcal-client-free", ClientRequest(meshcalId, "sched@x.test")));

            var mail = DeliveredTo(inviter);
            Assert.Equal("Ann's retro", mail.Subject);
            // In this mail the link is addressed to the client's email, not the scheduler's.
            Assert.Contains("&subject=Ann%27s+retro&to=carl%40x.test'", mail.HtmlBody);
        }

        [Fact]
        public async Task MeshcalClientFreeWithoutServerRowIsNotFoundAndLogged()
        {
            var response = await Post("/api/User/meshcal-client-free", ClientRequest(Guid.NewGuid(), "sched@x.test"));

            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            var error = await response.Content.ReadAsStringAsync();
            // Logs sit in a Logs folder beside the API assembly. The test expects some log file
            // whose whole text equals the 404 body.
            var logs = Path.Combine(Path.GetDirectoryName(typeof(Startup).Assembly.Location), "Logs");
            Assert.Contains(Directory.GetFiles(logs, "Log_*.txt", SearchOption.AllDirectories), f => File.ReadAllText(f) == error);
        }
    }
}
