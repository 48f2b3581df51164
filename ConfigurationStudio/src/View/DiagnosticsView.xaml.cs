using System.Windows;

namespace ConfigurationStudio.View
{
    /// <summary>
    /// The diagnostics of an online device's mapped objects (DatabaseViewModel.Diagnostics).
    /// </summary>
    public partial class DiagnosticsView : Window
    {
        public DiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
