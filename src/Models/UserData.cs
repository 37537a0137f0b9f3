/*
 * Account fields that can be listed without the password hash or salt.
 */
using System;

namespace TalneLin.Models
{
    public class UserData
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public DateTime CreateOn { get; set; }
    }
}
