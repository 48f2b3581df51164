namespace ConfigurationStudio.Model
{
    /// <summary>
    /// Tree item for a gateway device of the project; its id is the device's product id.
    /// </summary>
    public class DeviceModel : ProjectTreeItemModel
    {
        /// <summary>
        /// The device's database as the catalog describes it; every device added to a project gets
        /// a copy of it. Null for a device without a database.
        /// </summary>
        public DatabaseModel Database { get; set; }

        public DeviceModel(ProjectModel parentProject, uint id, string name, string imageUri)
            : base(parentProject, id, true, name, imageUri, true, false, true, false)
        {
            CompatibilityType = CompatiblityTypes.DEVICE;
        }

        public DeviceModel(DeviceModel device)
            : base(device)
        {
            Database = device.Database;
        }
    }
}
