using Microsoft.Maui.Controls;
using System.ComponentModel;

namespace MauiAppCardReader2
{
    using CommunityToolkit.Maui.Core;

    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Hold the current card number from the current message
        /// Used in OnMediaCaptured to know what to upload as a file name
        /// </summary>
        private string currCardNum;

        /// <summary>
        /// Mainpage constructor
        /// </summary>
        /// <param name="_vm"> MainPageVM for this form</param>
        ///
        public MainPage(MauiAppCardReader2.ViewModels.MainPageVM _vm)
        {
            InitializeComponent();
            this.BindingContext = _vm;
            //start the camera 
            cameraView1.StartCameraPreview(CancellationToken.None); 
            // register with OnMediaCaptured for OnMediaCaptured event
            cameraView1.MediaCaptured += CameraView_MediaCaptured;
            cameraView1.IsVisible = true; 
            // Default card number until the first accepted message arrives.
            currCardNum = "0";
            //register this page as a message receiver for card number
            _vm._chatService.RegisterMessage("MessageReceived", TakePicture); 
        }
        /// <summary>
        /// Runs only when the page is collected, so the callback stays registered and keeps a
        /// reference to the page until then. Deregistering by name also removes every other
        /// callback registered as MessageReceived.
        /// </summary>
        ~MainPage(){
            var _vm = (MauiAppCardReader2.ViewModels.MainPageVM) BindingContext; 
            cameraView1.StopCameraPreview();
            //turn off this receiving messages because nobody wants to talk to us anymore!! 
            _vm._chatService.DeRegisterMessage("MessageReceived");
        }
        public void OnStateChange(string? state1){
        }
        /// <summary>
        /// Callback for the MessageReceived chat message, takes a picture of the card
        /// </summary>
        /// <param name="cardnum">card number used for the uploaded file name</param>
        public void TakePicture(string cardnum){

            // Only card numbers that are non-empty and contain no path separator or invalid file
            // name character are accepted, so the upload name stays a single file in the FTP
            // working folder. Messages that arrive while the box is unchecked are dropped, not
            // queued.
            if(CameraTurnedOn.IsChecked && IsPlainFileNamePart(cardnum)){
                // The card number is stored before the capture starts because the captured image
                // arrives later in CameraView_MediaCaptured, which reads it from this field. A
                // second message before that handler runs replaces the name.
                currCardNum = cardnum; 
                cameraView1.CaptureImage(CancellationToken.None);
            }
        }

        /// <summary>
        /// Checks that the card number can be used inside a single file name
        /// </summary>
        /// <param name="value">card number from the chat message</param>
        private static bool IsPlainFileNamePart(string? value)
        {
            // Slashes are tested on their own as well because the invalid character set depends on
            // the platform, and both kinds of separator must be refused everywhere.
            return !string.IsNullOrEmpty(value)
                && value.IndexOfAny(new[] { '/', '\\' }) < 0
                && value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// callback for MediaCaptured
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CameraView_MediaCaptured(object? sender, CommunityToolkit.Maui.Views.MediaCapturedEventArgs e)
        {
            // The upload runs on the UI thread either way. When the event comes from another
            // thread the work is posted to the dispatcher and not awaited.
            if (Dispatcher.IsDispatchRequired)
            {
                string cardNum = currCardNum;
                Dispatcher.DispatchAsync(() => {
                    byte[] buffer = new byte[e.Media.Length];
                    e.Media.ReadExactly(buffer, 0, buffer.Length);
                    using (FluentFTP.FtpClient client = new FluentFTP.FtpClient())
                    {
                        try
                        { 
                            string Host = Environment.GetEnvironmentVariable("CARDREADER_FTP_HOST") ?? "www.cardreader.example"; 
                            string UserName = "<ftp-user>";
                            string Password = "<ftp-password>";

                            // The name is built from the card number accepted when the picture
                            // arrived, for example card 42 gives Card42.jpg. It starts as Card0.jpg
                            // if nothing was accepted yet.
                            string filename = "Card" + cardNum + ".jpg";
                            client.Host = Host;
                            client.Credentials = new System.Net.NetworkCredential(UserName, Password);
                            client.Connect();
                            client.UploadBytes(buffer, filename);
                        }
                        catch (Exception x)
                        {
                            // Connection and upload failures are only written to the console, so
                            // the picture is lost and no retry happens.
                            Console.WriteLine(x.ToString());
                        }
                        
                    }
                });
            }
            else
            {
                string Host = Environment.GetEnvironmentVariable("CARDREADER_FTP_HOST") ?? "www.cardreader.example"; 
                string UserName = "<ftp-user>";
                string Password = "<ftp-password>";

                string filename = "Card" + currCardNum + ".jpg";
                using (FluentFTP.FtpClient client = new FluentFTP.FtpClient())
                {
                    try
                    {
                        client.Host = Host;
                        client.Credentials = new System.Net.NetworkCredential(UserName, Password);
                        client.Connect();
                        // This path sends the media stream directly, reading it from its current
                        // position.
                        client.UploadStream(e.Media, filename);
                    }catch(Exception x){
                        Console.WriteLine(x.ToString());
                    }
                }  
            }
        }

        /// <summary>
        /// helper fcn to update the VM on a changed value
        /// also where you set data directly from the UI 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CameraTurnedOn_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
        }
    }
}
