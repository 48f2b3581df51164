using ConfigurationStudio.Model;
using SolbeVo;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// A gateway device of the project. It owns the database of the items below it and, while the
    /// device is online, the attached device, which makes its subtree read-only.
    /// </summary>
    public class DeviceViewModel : ProjectTreeItemViewModel
    {
        private IccOnlineDevice _onlineDevice;

        /// <summary>
        /// Null until CreateDatabase runs, and for a device whose model has no database.
        /// </summary>
        public DatabaseViewModel Database { get; private set; }

        /// <summary>
        /// The attached device, or null while offline.
        /// </summary>
        public IccOnlineDevice OnlineDevice
        {
            get { return _onlineDevice; }
            set { Set(ref _onlineDevice, value); }
        }

        public override string ModuleTypeString => "Port";

        /// <summary>
        /// An online device is read-only, so it stays in its project until it goes offline.
        /// </summary>
        public override bool IsRemovable => base.IsRemovable && OnlineDevice == null;

        public DeviceViewModel(DeviceModel device)
            : base(device)
        {
        }

        /// <summary>
        /// A copy starts without a database and offline; adding it to a project creates its
        /// database.
        /// </summary>
        public DeviceViewModel(DeviceViewModel deviceVM)
            : base(deviceVM)
        {
        }

        /// <summary>
        /// Gives the device its own copy of the database its model describes.
        /// </summary>
        public void CreateDatabase()
        {
            DatabaseModel database = ((DeviceModel)_itemModel).Database;

            if (database != null)
            {
                Database = new DatabaseViewModel(new DatabaseModel(database));
                RaisePropertyChanged(nameof(Database));
            }
        }
    }
}
