using System;

namespace TalneLin.Models
{
    public class MeshcalManagement
    {
        /// <summary>
        /// Key of the row: one meshcal has one "server" row and many "client" rows under the same
        /// MeshcalId.
        /// </summary>
        public int Id { get; set; }
        public Guid MeshcalId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Data { get; set; }
        public bool Deleted { get; set; }
        public DateTimeOffset CreateOd { get; set; }
        public string Type { get; set; }
        public string SubjectTitle { get; set; }
    }
}
