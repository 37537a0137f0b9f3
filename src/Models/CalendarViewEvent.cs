/*
 * Copies a Microsoft Graph calendar event into read-only values: its id, subject, organizer
 * display name, and parsed start and end times.
 */
using Microsoft.Graph;
using System;

namespace TalneLin.APIs.Models
{
    public class CalendarViewEvent
    {
        /// <summary>
        /// Initialize a calendar event
        /// </summary>
        public CalendarViewEvent(Event graphEvent)
        {
            Id = graphEvent.Id;
            Subject = graphEvent.Subject;
            // Throws a NullReferenceException if the event has no organizer or no organizer email
            // address.
            Organizer = graphEvent.Organizer.EmailAddress.Name;
            // The TimeZone field next to this string is not read, so the parsed value carries no
            // zone.
            Start = DateTime.Parse(graphEvent.Start.DateTime);
            End = DateTime.Parse(graphEvent.End.DateTime);
        }

        /// <summary>
        /// Gets the graph event ID
        /// </summary>
        public string Id { get; private set; }

        public string Subject { get; private set; }

        public string Organizer { get; private set; }

        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }
    }
}
