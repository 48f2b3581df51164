using System;

namespace SolbeVo.Device_Discovery
{
    /// <summary>
    /// Class for encapsulating custom device discovery parameters.
    /// </summary>
    public class CustomDeviceDiscoveryEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the detected device.
        /// </summary>
        public IActiveDevice Device { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomDeviceDiscoveryEventArgs"/> class.
        /// </summary>
        /// <param name="dev">The device.</param>
        public CustomDeviceDiscoveryEventArgs(IActiveDevice dev)
        {
            Device = dev;
        }
    }

    /// <summary>
    /// Class for storing remote device details, which are used for uniquely identifying a remote
    /// device.
    /// </summary>
    public class RemoteDeviceDetails
    {
        /// <summary>
        /// Gets the name of the site.
        /// </summary>
        public virtual string SiteName { get; protected set; }

        /// <summary>
        /// Gets the address of the device.
        /// </summary>
        public virtual string Address { get; protected set; }

        /// <summary>
        /// Constructs a new remote device details object.
        /// </summary>
        /// <param name="siteName">The name of the site the remote device is located at.</param>
        /// <param name="address">The address of the remote device.</param>
        public RemoteDeviceDetails(string siteName, string address)
        {
            SiteName = siteName;
            Address = address;
        }

        /// <summary>
        /// Determines whether two remote device details refer to the same device.
        /// </summary>
        /// <param name="obj">The remote device details.</param>
        /// <returns>True if the devices are determined to be equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            RemoteDeviceDetails other = obj as RemoteDeviceDetails;
            return other != null && other.SiteName == SiteName && other.Address == Address;
        }

        /// <summary>
        /// Hash function for a remote device.
        /// </summary>
        /// <returns>The hash value of the remote device object.</returns>
        public override int GetHashCode()
        {
            // Throws NullReferenceException when either SiteName or Address is null, although
            // Equals accepts nulls. The sum may wrap past int.MaxValue; unchecked arithmetic makes
            // that harmless. Swapped values such as ("a","b") and ("b","a") hash alike but are
            // still told apart by Equals.
            return SiteName.GetHashCode() + Address.GetHashCode();
        }

        /// <summary>
        /// Gets a string representation of the remote device details.
        /// </summary>
        /// <returns>A string representing the remote device details.</returns>
        public override string ToString()
        {
            return $"{SiteName}/{Address}";
        }
    }
}
