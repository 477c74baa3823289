using Android.App;
using Android.Runtime;

namespace MauiAppCardReader2
{
    /// <summary>
    /// The Android application class: builds the app that MainActivity shows
    /// </summary>
    [Application]
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr _handle, JniHandleOwnership _ownership)
            : base(_handle, _ownership)
        {
        }

        protected override MauiApp CreateMauiApp()
        {
            return MauiProgram.CreateMauiApp();
        }
    }
}
