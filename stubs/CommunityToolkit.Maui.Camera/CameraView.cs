// Stand-in for the CommunityToolkit.Maui.Camera package, which is not served here, and for the
// camera, a device: a capture gives the bytes of the file that the setting CAMERA_IMAGE names.
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class CameraBuilderExtensions
    {
        /// <summary>
        /// Registers the camera with the app; the stand-in needs nothing registered
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkitCamera(this MauiAppBuilder _builder)
        {
            return _builder;
        }
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum CameraFlashMode
    {
        Off,
        On,
        Auto
    }
}

namespace CommunityToolkit.Maui.Views
{
    using CommunityToolkit.Maui.Core;

    public class MediaCapturedEventArgs : EventArgs
    {
        public MediaCapturedEventArgs(Stream _media)
        {
            Media = _media;
        }

        public Stream Media { get; }
    }

    public class CameraView : View
    {
        public static readonly BindableProperty CameraFlashModeProperty =
            BindableProperty.Create(nameof(CameraFlashMode), typeof(CameraFlashMode), typeof(CameraView), CameraFlashMode.Off);

        public CameraFlashMode CameraFlashMode
        {
            get { return (CameraFlashMode)GetValue(CameraFlashModeProperty); }
            set { SetValue(CameraFlashModeProperty, value); }
        }

        public event EventHandler<MediaCapturedEventArgs>? MediaCaptured;

        public Task StartCameraPreview(CancellationToken _token)
        {
            return Task.CompletedTask;
        }

        public void StopCameraPreview()
        {
        }

        /// <summary>
        /// Raises MediaCaptured on the calling thread with the picture in a stream that stays open
        /// </summary>
        public Task CaptureImage(CancellationToken _token)
        {
            byte[] picture = File.ReadAllBytes(Environment.GetEnvironmentVariable("CAMERA_IMAGE") ?? "");
            MediaCaptured?.Invoke(this, new MediaCapturedEventArgs(new MemoryStream(picture)));
            return Task.CompletedTask;
        }
    }
}
