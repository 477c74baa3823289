namespace MauiAppCardReader2
{
    public class App : Application
    {
        private readonly MainPage _mainPage;

        /// <summary>
        /// App constructor
        /// </summary>
        /// <param name="_page">MainPage resolved from the services</param>
        public App(MainPage _page)
        {
            _mainPage = _page;
        }

        /// <summary>
        /// Makes the app's only window, showing the MainPage
        /// </summary>
        protected override Window CreateWindow(IActivationState? _activationState)
        {
            return new Window(_mainPage);
        }
    }
}
