using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Zalmerio.FctTool.Gui
{
    /// <summary>
    /// Interaction logic for WindowMiniAntTargetSelector.xaml
    /// </summary>
    public partial class WindowMiniAntTargetSelector : Window
    {
        public WindowMiniAntTargetSelector()
        {
            InitializeComponent();

            // Bindings resolve against the application object, which holds the target databases.
            this.DataContext = Application.Current;
        }

        public string Firmware { get; set; }

        public string Caption { get; set; }

        public String[] CoreCommand { get; set; }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Caption and CoreCommand are read only here, so they must be set before the window is
        /// shown. A nonzero core result closes the window as cancelled, unless the user has closed it
        /// already; with no command it simply stays open.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = Caption;

            if (CoreCommand != null)
            {
                if ((await GetMiniAntTarget() != 0) && this.IsVisible)
                {
                    this.DialogResult = false;
                    this.Close();
                }
            }
        }

        private async Task<int> GetMiniAntTarget()
        {
            return await Task.Run(() => MainWindow.MainCore.Run(CoreCommand));
        }
    }
}
