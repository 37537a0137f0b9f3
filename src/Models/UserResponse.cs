/*
 * Outcome of a user action as a success flag and message.
 */
namespace TalneLin.Models
{
    public class UserResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
