namespace TalneLin.APIs.Graph
{
    /// <summary>
    /// Names for custom security claims this sample uses
    /// </summary>
    public static class GraphClaimTypes
    {
        /// <summary>
        /// User's name from Microsoft Graph
        /// </summary>
        public const string DisplayName = "graph_name";

        /// <summary>
        /// User's email from Microsoft Graph
        /// </summary>
        public const string Email = "graph_email";

        /// <summary>
        /// User's photo from Microsoft Graph
        /// </summary>
        public const string Photo = "graph_photo";

        /// <summary>
        /// User's mailbox settings from Microsoft Graph
        /// </summary>
        public const string TimeZone = "graph_timezone";

        /// <summary>
        /// User's mailbox settings from Microsoft Graph
        /// </summary>
        public const string TimeFormat = "graph_timeformat";

        /// <summary>
        /// User's mailbox settings from Microsoft Graph
        /// </summary>
        public const string DateFormat = "graph_dateformat";
    }
}
