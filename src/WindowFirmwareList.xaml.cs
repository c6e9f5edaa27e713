/*
 * A modal dialog for choosing a firmware file. It binds to itself and exposes the chosen name and
 * the shared firmware database. OK and Cancel set DialogResult; choosing a file with Browse also
 * accepts the dialog. The caller reads SelectedFirmwareName after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Data;

namespace Zalmerio.FctTool.Gui
{
    /// <summary>
    /// Interaction logic for WindowFirmwareList.xaml
    /// </summary>
    public partial class WindowFirmwareList : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public WindowFirmwareList()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window's own properties.
            this.DataContext = this;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private string selectedFirmwareName = null;
        public string SelectedFirmwareName
        {
            get
            {
                return selectedFirmwareName;
            }
            set
            {
                selectedFirmwareName = value;
                RaisePropertyChanged("SelectedFirmwareName");
            }
        }

        // data model
        public ListCollectionView FirmwareCollection { get; private set; }

        /// <summary>
        /// Reads through to the application-wide database on each access, so no copy is held here.
        /// </summary>
        public GuiFirmwareDatabase DBFirmware
        {
            get
            {
                return MainWindow.MainApp.DBFirmware;
            }
        }

        private void WindowFirmwareList_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void WindowFirmwareList_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is only allowed on a window opened with ShowDialog, so this
            // dialog must be shown modally.
            this.DialogResult = true;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The current name is passed as the default, so the browser opens on that file or
            // folder when it exists.
            string fileName = BrowseForFile.Open("Zip files (*.zip)|*.zip|Cdi files (*.cdi)|*.cdi|All files (*.*)|*.*", this.SelectedFirmwareName);

            // A cancelled browse returns null, and the list dialog then stays open.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                this.SelectedFirmwareName = fileName;
                this.DialogResult = true;
                this.Close();
            }
        }

        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
    }
}
