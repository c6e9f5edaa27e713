/*
 * A modal dialog for choosing a target, with the choice exposed as SelectedTargetAddress. OK and a
 * grid double-click both accept the dialog; Cancel rejects it. Callers read the address after
 * ShowDialog returns true.
 */
using System.Windows;

namespace Zalmerio.FctTool.Gui
{
    /// <summary>
    /// Interaction logic for WindowTargetList.xaml
    /// </summary>
    public partial class WindowTargetList : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public WindowTargetList()
        {
            this.InitializeComponent();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private string selectedTargetAddress = null;
        public string SelectedTargetAddress
        {
            get
            {
                return selectedTargetAddress;
            }
            set
            {
                selectedTargetAddress = value;
                RaisePropertyChanged("SelectedTargetAddress");
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires a window opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Has the parameterless signature of PageTargetLocator.GridDoubleClick. It accepts the
        /// dialog exactly as OK does.
        /// </summary>
        private void Grid_DoubleClick()
        {
            this.DialogResult = true;
            this.Close();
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
