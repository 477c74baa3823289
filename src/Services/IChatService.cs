using Microsoft.AspNetCore.SignalR.Client;

namespace MauiAppCardReader2.Services
{
    /// <summary>
    /// Interface for chat service used to send messages across the websocket. 
    /// </summary>
    public interface IChatService
    {
        /// <summary>
        /// function to register a callback for chat socket calllback
        /// </summary>
        /// <param name="_messageName">the message Title </param>
        /// <param name="_messageCallback">The callback passes the arguments string </param>
        void RegisterMessage(string _messageName, Action<string> _messageCallback);
        /// <summary>
        /// Removes every callback registered under this name.
        /// </summary>
        void DeRegisterMessage(string _messageName);
        /// <summary>
        /// Returns true when the hub took the message, false when it is not connected or the invoke throws.
        /// </summary>
        Task<bool> SendMessage(string message);
        /// <summary>
        /// True for any state other than Disconnected.
        /// </summary>
        bool IsConnected();
        /// <summary>
        /// Raised when the connection's state changes.
        /// </summary>
        event EventHandler<ConnectionEventArgs>? ConnectionChanged;
    }

    public interface ISeldenorLogger
    {
        void OpenLog(String logFileName);
        void Log(String message);
    }




}
