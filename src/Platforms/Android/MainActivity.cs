using Android.App;
using Android.Content.PM;

namespace MauiAppCardReader2
{
    /// <summary>
    /// The listed configuration changes are handled by the activity itself instead of restarting
    /// it, so rotating the phone keeps the page and its camera preview.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
        public MainActivity()
        {
        }
    }
}
