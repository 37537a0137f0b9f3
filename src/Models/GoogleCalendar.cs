using System;

namespace TalneLin.Models
{
    public class GoogleCalendar
    {
        /// <summary>
        /// The Google access token the front end got when its user signed in with Google.
        /// </summary>
        public string AccessToken { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
