using AndroidHost;
using MauiAppCardReader2.Services;
using MauiAppCardReader2.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;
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
            new Thread(Dispatcher.Run) { IsBackground = true }.Start();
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
                    CameraBox.IsChecked = false;
                }
            });
        }

        [Fact]
        public void StartShowsMainPageConnectedWithTheCameraBoxUnticked()
        {
            MainPage page = Assert.IsType<MainPage>(_app.Window.Page);
            Assert.IsType<MainPageVM>(page.BindingContext);
            Assert.Equal("Connected, camera off", Host.Describe(page));
        }

        [Fact]
        public void TheAppLogsToTheFileItOpened()
        {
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
            Assert.Equal("earlier\nafter\n", File.ReadAllText(file));
            SeldenorLogger closed = new SeldenorLogger();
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
                (await http.PostAsync(url, new StringContent("42"))).EnsureSuccessStatusCode();
                await WaitFor(() => File.Exists(Uploaded("Card42.jpg")) && new FileInfo(Uploaded("Card42.jpg")).Length == Picture.Length);
                Assert.Equal(Picture, File.ReadAllBytes(Uploaded("Card42.jpg")));
            }
            finally
            {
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
            string[] before = Directory.GetFileSystemEntries(Uploaded(""), "*", SearchOption.AllDirectories);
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
            await WaitFor(() => Service.Connection.State == HubConnectionState.Connected);
            await Service.Connection.StopAsync();
            Assert.False(Service.IsConnected());
            Assert.True(await Service.SendMessage("offline"));
            await Service.Connection.StartAsync();
        }
    }
}
