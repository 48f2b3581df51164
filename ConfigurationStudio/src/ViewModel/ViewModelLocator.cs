using ConfigurationStudio.Common.Handlers.OnlineDevice;
using ConfigurationStudio.Stubs;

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

        /// <summary>
        /// The attached devices and the online ones; discovery runs from here to Cleanup.
        /// </summary>
        public OnlineDeviceHandler OnlineDevices { get; private set; }

        public ViewModelLocator()
        {
            Main = new MainViewModel();
            SerialCapture = new SerialCaptureViewModel();
            OnlineDevices = new OnlineDeviceHandler(StandInDeviceDiscoverer.FromAppSettings());
        }

        /// <summary>
        /// Called when the main window closes.
        /// </summary>
        public void Cleanup()
        {
            Main.Cleanup();
            OnlineDevices.Cleanup();
            SerialCapture.Cleanup();
        }
    }
}
