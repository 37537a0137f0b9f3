/*
 * A success flag with a message text for the caller.
 */
namespace TalneLin.Models
{
    public class Response
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
