namespace ConfigurationStudio.Helper_Classes
{
    /// <summary>
    /// Name, description and image of a tree item or of a group of modules. Groups with equal
    /// values are one group, so the module list groups its entries by GroupDetails.
    /// </summary>
    public class DetailsGroup
    {
        public string Name { get; private set; }

        public string Description { get; private set; }

        public string ImageUri { get; private set; }

        public DetailsGroup(string name, string description, string imageUri)
        {
            Name = name;
            Description = description;
            ImageUri = imageUri;
        }

        public override bool Equals(object obj)
        {
            return obj is DetailsGroup group && group.Name == Name && group.Description == Description && group.ImageUri == ImageUri;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode();
        }
    }
}
