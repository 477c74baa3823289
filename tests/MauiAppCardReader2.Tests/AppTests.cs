using AndroidHost;
using MauiAppCardReader2.Services;
using MauiAppCardReader2.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace MauiAppCardReader2.Tests
{
    /// <summary>
    /// The app, built and given a window on a dispatcher thread as stubs/AndroidHost does it
    /// </summary>
    public class AppFixture
    {
        public readonly HostDispatcher Dispatcher = new HostDispatcher();
        public readonly Window Window;

        public AppFixture()
        {
            DispatcherProvider.SetCurrent(Dispatcher);
            // A background thread does not keep the test process alive.
            new Thread(Dispatcher.Run) { IsBackground = true }.Start();
            // This blocks the fixture until the window exists on the dispatcher thread. The
            // dispatcher is made current before any app code runs.
            Window = Dispatcher.DispatchAsync(Host.CreateWindow).Result;
        }
    }

    public class AppTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _app;

        public AppTests(AppFixture _fixture)
        {
            _app = _fixture;
        }

        private MainPage Page => (MainPage)_app.Window.Page!;

        private CheckBox CameraBox => Host.CameraBox(Page);

        private ChatService Service => (ChatService)((MainPageVM)Page.BindingContext)._chatService;

        private static byte[] Picture => File.ReadAllBytes(Environment.GetEnvironmentVariable("CAMERA_IMAGE")!);

        private static string Uploaded(string _name)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("FTP_ROOT")!, _name);
        }

        private static async Task WaitFor(Func<bool> _condition)
        {
            // Polls for up to about 10 s (100 × 100 ms). The final assert checks once more.
            for (int i = 0; i < 100 && !_condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(_condition());
        }

        /// <summary>
        /// Ticks the camera box as a tap would, runs the action on the UI thread, then unticks it
        /// </summary>
        private Task OnUiThreadWithBoxTicked(Action _action)
        {
            return _app.Dispatcher.DispatchAsync(() =>
            {
                CameraBox.IsChecked = true;
                try
                {
                    _action();
                }
                finally
                {
                    // The box is unticked even if the action throws, so later tests start with the
                    // camera off.
                    CameraBox.IsChecked = false;
                }
            });
        }

        /// <summary>
        /// Keeps the lines that a service logs
        /// </summary>
        private class LoggedLines : List<string>, ISeldenorLogger
        {
            /// <summary>
            /// This logger only collects lines, so no file is opened.
            /// </summary>
            public void OpenLog(string _logFileName)
            {
            }

            public void Log(string _message)
            {
                Add(_message);
            }
        }

        [Fact]
        public async Task StartShowsMainPageConnectedWithTheCameraBoxUnticked()
        {
            MainPage page = Assert.IsType<MainPage>(_app.Window.Page);
            Assert.IsType<MainPageVM>(page.BindingContext);
            await WaitFor(() => Host.Describe(page) == "Connected, camera off");
        }

        [Fact]
        public async Task AFailedStartIsLoggedAndTriedAgainWhileTheLabelReadsOffline()
        {
            // A port with nothing on it until the first start has failed, then passed on to the hub.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port. Stopping right away leaves it closed, so
            // the first start fails.
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Uri hub = new Uri(Environment.GetEnvironmentVariable("CARDREADER_HUB_URL")!);
            // The service is built while the URL names the dead port, then the variable is
            // restored so later tests keep the real hub.
            Environment.SetEnvironmentVariable("CARDREADER_HUB_URL", "http://127.0.0.1:" + port + "/chat");
            LoggedLines log = new LoggedLines();
            ChatService service = new ChatService(log);
            Environment.SetEnvironmentVariable("CARDREADER_HUB_URL", hub.ToString());
            MainPageVM vm = new MainPageVM(service);
            await WaitFor(() => log.ToArray().Any(l => l.StartsWith("Chat connection failed")));
            Assert.Equal("Offline", vm.Connected);
            Assert.False(service.IsConnected());
            Assert.False(await service.SendMessage("offline"));
            // The listener goes back on the same port so the service's next retry reaches the real
            // hub through the byte forwarding below.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = Task.Run(async () =>
            {
                // This loop has no exit. Stopping the listener at the end of the test makes the
                // accept throw, which ends the task.
                while (true)
                {
                    TcpClient inbound = await listener.AcceptTcpClientAsync();
                    TcpClient outbound = new TcpClient(hub.Host, hub.Port);
                    _ = inbound.GetStream().CopyToAsync(outbound.GetStream());
                    _ = outbound.GetStream().CopyToAsync(inbound.GetStream());
                }
            });
            await WaitFor(() => vm.Connected == "Connected");
            await service.Connection.StopAsync();
            await WaitFor(() => vm.Connected == "Offline");
            listener.Stop();
        }

        [Fact]
        public void TheAppLogsToTheFileItOpened()
        {
            // This takes the most recently written log, which is taken to be the app's own.
            FileInfo log = new DirectoryInfo(".").GetFiles("*log_*.txt").OrderBy(f => f.LastWriteTimeUtc).Last();
            using StreamReader reader = new StreamReader(new FileStream(log.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            string text = reader.ReadToEnd();
            Assert.StartsWith("test1\n", text);
            Assert.Contains("Chat Message was register as :MessageReceived\n", text);
        }

        [Fact]
        public void NothingIsLoggedBeforeOpenLogNorWhereTheFileCannotBeOpened()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "earlier\n");
            SeldenorLogger logger = new SeldenorLogger();
            logger.Log("before");
            logger.OpenLog(file);
            logger.Log("after");
            // "before" is lost since OpenLog had not run yet, and the file is appended to, not
            // replaced.
            Assert.Equal("earlier\nafter\n", File.ReadAllText(file));
            SeldenorLogger closed = new SeldenorLogger();
            // The path runs under a file, so it cannot be opened. The Log call after it must not
            // throw.
            closed.OpenLog(Path.Combine(file, "no folder", "log.txt"));
            closed.Log("lost");
        }

        [Fact]
        public async Task CardNumberFromTheHubIsUploadedAsItsPicture()
        {
            await WaitFor(() => Service.Connection.State == HubConnectionState.Connected);
            await _app.Dispatcher.DispatchAsync(() => CameraBox.IsChecked = true);
            try
            {
                string url = Environment.GetEnvironmentVariable("CARDREADER_HUB_URL")!.Replace("/chat", "/send/MessageReceived");
                using HttpClient http = new HttpClient();
                // Both cards arrive while the UI thread is still busy: each picture keeps its own number.
                TaskCompletionSource busy = new TaskCompletionSource();
                List<string> handled = new List<string>();
                Service.RegisterMessage("Handled", handled.Add);
                // This blocks the dispatcher thread until busy is set, so both cards queue behind
                // it.
                _ = _app.Dispatcher.DispatchAsync(() => busy.Task.Wait());
                foreach (string number in new[] { "42", "43" })
                {
                    (await http.PostAsync(url, new StringContent(number))).EnsureSuccessStatusCode();
                }
                // Both numbers must be in before the UI thread is freed, or the cards would not
                // overlap.
                await WaitFor(() => handled.Count == 2);
                Service.DeRegisterMessage("Handled");
                busy.SetResult();
                foreach (string name in new[] { "Card42.jpg", "Card43.jpg" })
                {
                    // The file can exist before the upload ends, so this waits for the full length
                    // before comparing bytes.
                    await WaitFor(() => File.Exists(Uploaded(name)) && new FileInfo(Uploaded(name)).Length == Picture.Length);
                    Assert.Equal(Picture, File.ReadAllBytes(Uploaded(name)));
                }
            }
            finally
            {
                // Unticked even on failure, since the start test expects "camera off".
                await _app.Dispatcher.DispatchAsync(() => CameraBox.IsChecked = false);
            }
        }

        [Fact]
        public async Task TakePictureOnTheUiThreadUploadsTheStream()
        {
            await OnUiThreadWithBoxTicked(() => Page.TakePicture("7"));
            Assert.Equal(Picture, File.ReadAllBytes(Uploaded("Card7.jpg")));
        }

        [Fact]
        public async Task NothingIsUploadedUntickedForAnEmptyNumberOrOneWithASlash()
        {
            // The FTP client takes a backslash as a separator: a name let through would land in this folder.
            Directory.CreateDirectory(Uploaded("Carda"));
            // A snapshot of everything under the FTP root, to prove nothing was added.
            string[] before = Directory.GetFileSystemEntries(Uploaded(""), "*", SearchOption.AllDirectories);
            // The box is unticked here, so number "1" must not be uploaded.
            await _app.Dispatcher.DispatchAsync(() => Page.TakePicture("1"));
            await OnUiThreadWithBoxTicked(() =>
            {
                Page.TakePicture("");
                Page.TakePicture("a/b");
                Page.TakePicture("a\\b");
            });
            Assert.Equal(before, Directory.GetFileSystemEntries(Uploaded(""), "*", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task AnFtpFailureIsWrittenToTheConsole()
        {
            StringWriter console = new StringWriter();
            TextWriter standard = Console.Out;
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("CARDREADER_FTP_HOST", "127.0.0.2");
            try
            {
                await OnUiThreadWithBoxTicked(() => Page.TakePicture("9"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("CARDREADER_FTP_HOST", "127.0.0.1");
                Console.SetOut(standard);
            }
            Assert.Contains("Exception", console.ToString());
            Assert.False(File.Exists(Uploaded("Card9.jpg")));
        }

        [Fact]
        public async Task SentMessagesReachRegisteredCallbacksUntilDeregistered()
        {
            await WaitFor(() => Service.Connection.State == HubConnectionState.Connected);
            List<string> echo = new List<string>();
            TaskCompletionSource<string> probe = new TaskCompletionSource<string>();
            Service.RegisterMessage("Echo", echo.Add);
            Assert.True(await Service.SendMessage("hello"));
            await WaitFor(() => echo.Contains("hello"));
            Service.DeRegisterMessage("Echo");
            Service.RegisterMessage("Probe", m => probe.TrySetResult(m));
            await Service.SendMessage("bye");
            // Probe getting "bye" shows the message has been delivered, so Echo's list proves the
            // deregistration.
            Assert.Equal("bye", await probe.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Service.DeRegisterMessage("Probe");
            Assert.Equal(new[] { "hello" }, echo);
        }

        [Fact]
        public async Task IsConnectedAndSendMessageFollowTheConnection()
        {
            await WaitFor(() => Service.Connection.State == HubConnectionState.Connected);
            Assert.True(Service.IsConnected());
            // Over the hub's message size limit: the hub drops the connection and the invoke throws.
            Assert.False(await Service.SendMessage(new string('x', 100000)));
            // The connection must come back on its own after the hub drops it.
            await WaitFor(() => Service.Connection.State == HubConnectionState.Connected);
        }
    }
}
