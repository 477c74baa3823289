namespace MauiAppCardReader2.Services
{
    /// <summary>
    /// A callback registered with the chat service under a message name
    /// </summary>
    public class RegisteredMessage
    {
        public string messageName;
        public Action<string> messageCallback;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_messageName">the name it was registered under</param>
        /// <param name="_messageCallback">called with the message's argument</param>
        public RegisteredMessage(string _messageName, Action<string> _messageCallback)
        {
            messageName = _messageName;
            messageCallback = _messageCallback;
        }
    }
}
