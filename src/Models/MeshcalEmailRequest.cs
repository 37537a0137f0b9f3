/*
 * Body of a send-email request: the inviter, the subject, the invitees and the mail text. The
 * tests expect 'tokenString' in that text to arrive as a JWT.
 */
using System;

namespace TalneLin.Models
{
    public class MeshcalEmailRequest
    {
        public Guid MeshcalId { get; set; }
        public string InviterName { get; set; }
        public string InviterEmail { get; set; }
        public string Data { get; set; }
        public string SubjectTitle { get; set; }
        /// <summary>
        /// Invitee addresses separated by ';'.
        /// </summary>
        public string InviteeMails { get; set; }
        public string Body { get; set; }
    }
}
