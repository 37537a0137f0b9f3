using System;
using System.Collections.Generic;

namespace TalneLin.Models
{
    public class MeshcalClientRequest
    {
        public Guid MeshcalId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Data { get; set; }
        public string SchedulerEmail { get; set; }
        /// <summary>
        /// Start of each free 30-minute slot, as date-time text.
        /// </summary>
        public List<string> ScheduleFrees { get; set; }
    }
}
