using System.Windows;

namespace ConfigurationStudio.View
{
    /// <summary>
    /// Lets the user pick one value of a SelectionBoxViewModel; ShowDialog gives true for OK.
    /// </summary>
    public partial class SelectionBoxView : Window
    {
        public SelectionBoxView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
