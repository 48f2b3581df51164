namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// The application resource "Locator": the views bind to its view models.
    /// </summary>
    public class ViewModelLocator
    {
        public MainViewModel Main { get; private set; }

        /// <summary>
        /// The one capture view model: it registers for the device notifications when made.
        /// </summary>
        public SerialCaptureViewModel SerialCapture { get; private set; }

        public ViewModelLocator()
        {
            Main = new MainViewModel();
            SerialCapture = new SerialCaptureViewModel();
        }

        /// <summary>
        /// Called when the main window closes.
        /// </summary>
        public void Cleanup()
        {
            Main.Cleanup();
            SerialCapture.Cleanup();
        }
    }
}
