/*
 * Register and login input; the tests' login requests omit UserName.
 */
namespace TalneLin.Models
{
    public class UserRequest
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
