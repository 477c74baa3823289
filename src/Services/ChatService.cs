using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui;

namespace MauiAppCardReader2.Services
{
    public class SeldenorLogger: ISeldenorLogger
    {
        private Stream _stream = Stream.Null;
        private String _logFileName = "";
        private bool logFileOpened = false; 
        public SeldenorLogger()
        {
        }
        public void OpenLog(String fileName)
        {
            _logFileName = fileName;
            try
            {
                _stream = new FileStream(_logFileName, FileMode.Append, FileAccess.Write);
                logFileOpened = true;
            }
            catch (Exception)
            {
            }
        }
        public void Log(String message)
        {
            // Nothing is written unless a log file was opened.
            if (logFileOpened)

            {
                message += "\n";
                Byte[] info = System.Text.Encoding.ASCII.GetBytes(message);
                // message.Length counts characters; ASCII encoding gives one byte per character,
                // so the count matches the buffer length.
                _stream.Write(info, 0, message.Length);
                _stream.Flush();
            }
        }
        ~SeldenorLogger()
        {
            if (logFileOpened)

            {
                _stream.Close();
            }
        }
    }

    public class ConnectionEventArgs : EventArgs
    {
        public HubConnection Connection { get; set; }
    }

    public class ChatService: IChatService
    {

        public ChatService(ISeldenorLogger logger)
        {
            _logger = logger;

            DateTime current = DateTime.Now;


            String logFileName = "log_" + current.ToString("f") +".txt" ;
            // The "f" format adds colons, spaces and commas, which are replaced so that the
            // timestamp can be used as a file name.
            logFileName = logFileName.Replace(':', '_');
            logFileName = logFileName.Replace(' ', '_');
            logFileName = logFileName.Replace(',', '_');
            logFileName = "C:\\users\\appuser\\logs\\" + logFileName;
            _logger.OpenLog(logFileName);
            _logger.Log("test1");

            // Delays between reconnect attempts. After the sixth failed attempt the client stops
            // retrying and the connection stays disconnected.
            var retryTimes = new TimeSpan[] {
                new TimeSpan(0,0,1),
                new TimeSpan(0,0,5),
                new TimeSpan(0,0,15),
                new TimeSpan(0,1,0),
                new TimeSpan(0,2,0),
                new TimeSpan(0,3,0)
            };
            _connection = new HubConnectionBuilder()
                            .WithUrl(Environment.GetEnvironmentVariable("CARDREADER_HUB_URL") ?? "https://chat.cardreader.example/chat")
                            .WithAutomaticReconnect(retryTimes)
                            .Build();
            _connection.Closed += OnConnectionChanged;
            _connection.Reconnecting += OnConnectionChanged;
            _connection.Reconnected += OnConnectionChanged;
            _connection.On<string>("MessageReceived", message =>
            {
                try
                {
                    _logger.Log("Message received as " + message);
                    // Every registered callback gets every MessageReceived message whatever name
                    // it was registered under. An exception from one callback is logged and the
                    // callbacks after it still run.
                    foreach (RegisteredMessage m in registeredMessages)
                    {
                        try
                        {
                            m.messageCallback(message);
                        }
                        catch (Exception x)
                        {
                            _logger.Log("Chat Message callback failed: " + x.Message);
                        }
                    }
                }
                catch (Exception)
                {
                }
             });
            _connection.On<string>("T2", message =>
            {
                try
                {
                    _logger.Log("T2 Message received as " + message);
                }
                catch (Exception)
                {
                }
            });
            // Start is posted to the main thread and nothing awaits it, so the constructor returns
            // before the connection exists. The automatic reconnect covers only a connection that
            // was made once, so a failed start is logged and tried again after the same delays.
            Task.Run(() =>
            {
                Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    foreach (TimeSpan delay in retryTimes.Prepend(TimeSpan.Zero))
                    {
                        try
                        {
                            await Task.Delay(delay);
                            await _connection.StartAsync();
                            break;
                        }
                        catch (Exception x)
                        {
                            _logger.Log("Chat connection failed: " + x.Message);
                        }
                    }
                    await OnConnectionChanged(null);
                });
            });
        }
        public HubConnection Connection { get { return _connection; } set { _connection = value; } }
        /// <summary>
        /// Raised when the hub connection has started or failed to, is reconnecting, has
        /// reconnected or has closed
        /// </summary>
        public event EventHandler<ConnectionEventArgs>? ConnectionChanged;
        /// <summary>
        /// Passes a change of the hub connection's state on to ConnectionChanged
        /// </summary>
        /// <param name="_reason">the exception or connection id that came with the change</param>
        private Task OnConnectionChanged(object? _reason)
        {
            ConnectionChanged?.Invoke(this, new ConnectionEventArgs { Connection = _connection });
            return Task.CompletedTask;
        }
        public void RegisterMessage(string _messageName, Action<string> _messageCallback)
        {
            _logger.Log("Chat Message was register as :" + _messageName);
            registeredMessages.Add(new RegisteredMessage(_messageName, _messageCallback));
        }
        public void DeRegisterMessage(string _messageName)
        {
            registeredMessages.RemoveAll(r => r.messageName == _messageName);
        }
        public bool IsConnected()
        {

            // Connecting and Reconnecting count as connected here; only Disconnected returns
            // false.
            return _connection.State != HubConnectionState.Disconnected;
        }
        private HubConnection _connection;
        private ISeldenorLogger _logger;
        public async Task<bool> SendMessage(string message)
        {
            // True only when the hub took the message; false when it is not connected or the
            // invoke fails.
            bool retVal = false;
            if (_connection.State == HubConnectionState.Connected){
                try
                {
                     await _connection.InvokeCoreAsync("SendMessage", new[] { message });
                    retVal = true;
                    _logger.Log("Message sent: " + message);
                }
                catch{
                    retVal = false;

                }
            }
            return retVal;
        }
        private List<RegisteredMessage> registeredMessages = new List<RegisteredMessage>();
    }
}
