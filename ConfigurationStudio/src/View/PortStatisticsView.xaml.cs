using System.Windows;

namespace ConfigurationStudio.View
{
    /// <summary>
    /// The traffic counters of an online device's port (a PortDiagnosticsViewModel).
    /// </summary>
    public partial class PortStatisticsView : Window
    {
        public PortStatisticsView()
        {
            InitializeComponent();
        }
    }
}
