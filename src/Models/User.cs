/*
 * A stored account that keeps the password only as hash and salt bytes, with creation and
 * modification times and an Enable flag.
 */
using System;

namespace TalneLin.Models
{
    public class User
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public byte[] PasswordHash { get; set; }
        public byte[] PasswordSalt { get; set; }
        public DateTime CreateOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public bool Enable { get; set; }
    }
}
