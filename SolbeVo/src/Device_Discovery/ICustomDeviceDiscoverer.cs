using System;

namespace SolbeVo.Device_Discovery
{
    /// <summary>
    /// Delegate for custom device discovery events.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event parameters.</param>
    public delegate void CustomDeviceDiscoveryEventHandler(object sender, CustomDeviceDiscoveryEventArgs e);
    
    /// <summary>
    /// Interface for custom device discoverers. Custom device discoverers are accessory devices that
    /// do not fall under the standard STM32 SYTAREX definition. These devices should be discovered dynamically.
    /// </summary>
    public interface ICustomDeviceDiscoverer
    {
        /// <summary>
        /// Raised when a custom device has been found.
        /// </summary>
        event CustomDeviceDiscoveryEventHandler DeviceAttached;

        /// <summary>
        /// Raised when a custom device has been disconnected.
        /// </summary>
        event CustomDeviceDiscoveryEventHandler DeviceDetached;

        /// <summary>
        /// Starts device discovery.
        /// </summary>
        void StartDiscovery();

        /// <summary>
        /// Stops device discovery.
        /// </summary>
        void StopDiscovery();

        /// <summary>
        /// Removes all remote device specifications.
        /// </summary>
        void ClearRemoteDevices();

        /// <summary>
        /// Registers a set of remote device details to query on.
        /// </summary>
        /// <param name="details">The remote device details.</param>
        void RegisterRemoteDevice(RemoteDeviceDetails details);
    }
}
