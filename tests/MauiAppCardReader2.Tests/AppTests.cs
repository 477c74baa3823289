using AndroidHost;
using MauiAppCardReader2.ViewModels;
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

        [Fact]
        public void StartShowsMainPageConnectedWithTheCameraBoxUnticked()
        {
            MainPage page = Assert.IsType<MainPage>(_app.Window.Page);
            Assert.IsType<MainPageVM>(page.BindingContext);
            Assert.Equal("Connected, camera off", Host.Describe(page));
        }
    }
}
