using Microsoft.AspNetCore.SignalR;

namespace TalneLin.APIs.Hubs
{
    /// <summary>
    /// The front end listens here for "notification", which UserController sends to all clients.
    /// </summary>
    public class NotificationHub : Hub
    {
    }
}
