using System.Windows;

namespace ConfigurationStudio.View
{
    /// <summary>
    /// The values of a device's database (a DatabaseViewModel), in the radix and data type picked.
    /// </summary>
    public partial class DatabaseView : Window
    {
        public DatabaseView()
        {
            InitializeComponent();
        }
    }
}
