namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// The application resource "Locator": the views bind to its view models.
    /// </summary>
    public class ViewModelLocator
    {
        public MainViewModel Main { get; private set; }

        public ViewModelLocator()
        {
            Main = new MainViewModel();
        }

        /// <summary>
        /// Called when the main window closes.
        /// </summary>
        public void Cleanup()
        {
            Main.Cleanup();
        }
    }
}
