// Stand-in for the Google.Apis.Calendar.v3 client library, which is not served here, and for
// Google's calendar service behind it. It holds only the members TalneLin.APIs calls. Each insert
// asks the credential for its access token and is refused without one; events are kept in memory
// under their calendar id for the life of the process. Google's sign-in is not rebuilt: the token
// is taken as given.
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService
    {
        private static readonly ConcurrentDictionary<string, List<Event>> Calendars = new ConcurrentDictionary<string, List<Event>>();

        public CalendarService(BaseClientService.Initializer initializer)
        {
            Initializer = initializer;
            Events = new EventsResource(this);
        }

        public BaseClientService.Initializer Initializer { get; }

        public EventsResource Events { get; }

        internal async Task<Event> InsertAsync(Event body, string calendarId)
        {
            var credential = Initializer.HttpClientInitializer as ITokenAccess;
            var token = credential == null ? null : await credential.GetAccessTokenForRequestAsync();
            if (string.IsNullOrEmpty(token))
            {
                throw new GoogleApiException("calendar", "401 Unauthorized: the request carries no access token");
            }
            body.Id = Guid.NewGuid().ToString("N");
            var events = Calendars.GetOrAdd(calendarId, _ => new List<Event>());
            lock (events)
            {
                events.Add(body);
            }
            return body;
        }
    }

    public class EventsResource
    {
        private readonly CalendarService _service;

        public EventsResource(CalendarService service)
        {
            _service = service;
        }

        public InsertRequest Insert(Event body, string calendarId)
        {
            return new InsertRequest(_service, body, calendarId);
        }

        public class InsertRequest
        {
            private readonly CalendarService _service;
            private readonly Event _body;
            private readonly string _calendarId;

            public InsertRequest(CalendarService service, Event body, string calendarId)
            {
                _service = service;
                _body = body;
                _calendarId = calendarId;
            }

            public Task<Event> ExecuteAsync()
            {
                return _service.InsertAsync(_body, _calendarId);
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class Event
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public EventDateTime Start { get; set; }
        public EventDateTime End { get; set; }
    }

    public class EventDateTime
    {
        public DateTime? DateTime { get; set; }
    }
}
