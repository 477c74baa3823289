// Stand-in for Android's part: a dispatcher looping on the main thread, the app built as the
// Android application class does, the window made as MainActivity does, and the user's taps on
// the camera box, one for each line typed on the console.
using System.Collections.Concurrent;
using MauiAppCardReader2;

namespace AndroidHost
{
    /// <summary>
    /// Runs posted work in order on the thread that calls Run
    /// </summary>
    public class HostDispatcher : IDispatcher, IDispatcherProvider
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private Thread? _mainThread;

        public bool IsDispatchRequired => Thread.CurrentThread != _mainThread;

        public bool Dispatch(Action _action)
        {
            _queue.Add(_action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan _delay, Action _action)
        {
            Task.Delay(_delay).ContinueWith(_ => Dispatch(_action));
            return true;
        }

        public IDispatcherTimer CreateTimer()
        {
            throw new NotSupportedException();
        }

        public IDispatcher? GetForCurrentThread()
        {
            return this;
        }

        public void Run()
        {
            _mainThread = Thread.CurrentThread;
            foreach (Action action in _queue.GetConsumingEnumerable())
            {
                action();
            }
        }

        public void Stop()
        {
            _queue.CompleteAdding();
        }
    }

    public static class Host
    {
        /// <summary>
        /// Builds the app as the Android application class does and makes its window as
        /// MainActivity does; runs on the dispatcher's thread
        /// </summary>
        public static Window CreateWindow()
        {
            MauiApp app = MauiProgram.CreateMauiApp();
            IApplication application = app.Services.GetRequiredService<IApplication>();
            return (Window)application.CreateWindow(new ActivationState(new MauiContext(app.Services)));
        }

        /// <summary>
        /// The camera box on the page, which a tap ticks or unticks
        /// </summary>
        public static CheckBox CameraBox(Page _page)
        {
            return _page.FindByName<CheckBox>("CameraTurnedOn");
        }

        /// <summary>
        /// The status label's text and whether the camera box is ticked
        /// </summary>
        public static string Describe(Page _page)
        {
            Label label = _page.GetVisualTreeDescendants().OfType<Label>().First();
            return label.Text + ", camera " + (CameraBox(_page).IsChecked ? "on" : "off");
        }

        public static void Main()
        {
            HostDispatcher dispatcher = new HostDispatcher();
            DispatcherProvider.SetCurrent(dispatcher);
            Page? page = null;
            dispatcher.Dispatch(() =>
            {
                page = CreateWindow().Page!;
                Console.WriteLine(Describe(page));
            });
            new Thread(() =>
            {
                while (Console.ReadLine() != null)
                {
                    dispatcher.Dispatch(() =>
                    {
                        CheckBox box = CameraBox(page!);
                        box.IsChecked = !box.IsChecked;
                        Console.WriteLine(Describe(page!));
                    });
                }
                dispatcher.Stop();
            }).Start();
            dispatcher.Run();
        }
    }
}
