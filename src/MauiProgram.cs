using MauiAppCardReader2.ViewModels;
using CommunityToolkit.Maui;
using MauiAppCardReader2.Services; 

namespace MauiAppCardReader2
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>().UseMauiCommunityToolkitCamera()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });
            // All services are singletons, so a single hub connection and one set of registered
            // callbacks are shared by every page instance.
            builder.Services.AddSingleton<ISeldenorLogger, SeldenorLogger>();
            builder.Services.AddSingleton<IChatService, ChatService>();
            builder.Services.AddSingleton<MainPageVM>();
            // Transient, so each resolve builds a new page, which calls StartCameraPreview and
            // registers its own callback once more.
            builder.Services.AddTransient<MainPage>();
           
            return builder.Build();
        }
    }
}
