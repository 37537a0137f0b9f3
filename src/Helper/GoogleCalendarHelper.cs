using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using System.Threading.Tasks;
using TalneLin.Models;

namespace TalneLin.APIs.Helper
{
    public static class GoogleCalendarHelper
    {
        /// <summary>
        /// Inserts the request's event into the "primary" calendar of the user whose token it carries.
        /// </summary>
        public static async Task<Event> CreateGoogleCalendar(GoogleCalendar request)
        {
            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = await GoogleAuthen(request)
            });
            var calendarEvent = new Event
            {
                Summary = request.Summary,
                Description = request.Description,
                Location = request.Location,
                Start = new EventDateTime { DateTime = request.Start },
                End = new EventDateTime { DateTime = request.End }
            };
            return await service.Events.Insert(calendarEvent, "primary").ExecuteAsync();
        }

        /// <summary>
        /// The user's credential from the access token the front end got at Google sign-in; null
        /// where the request carries none.
        /// </summary>
        public static Task<GoogleCredential> GoogleAuthen(GoogleCalendar request)
        {
            if (string.IsNullOrEmpty(request.AccessToken))
            {
                return Task.FromResult<GoogleCredential>(null);
            }
            return Task.FromResult(GoogleCredential.FromAccessToken(request.AccessToken));
        }
    }
}
