/*
 * Shows the firmware database grouped by target and lets the user import, delete and refresh
 * firmware. Each action runs a core command off the UI thread and then runs the list command
 * again. The page remembers the chosen firmware by id in a dependency property, so after each
 * fw-list run it can look the entry up again by that id.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Threading.Tasks;

namespace Zalmerio.FctTool.Gui
{
  public partial class PageFirmwareDatabase : PageBase
  {
    public static readonly DependencyProperty SelectedFirmwareNameProperty = DependencyProperty.Register("SelectedFirmwareName", typeof(string), typeof(PageFirmwareDatabase), new UIPropertyMetadata(string.Empty));
    public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(ControlMode), typeof(PageFirmwareDatabase), new UIPropertyMetadata(ControlMode.Choice));
    private GuiFirmwareDescriptor selectedFirmware = null;
    public enum ControlMode
    {
      Manager,
      Choice
    }

    public PageFirmwareDatabase()
    {
      // Create the collection view
      FirmwareCollection = new ListCollectionView(DBFirmware.Firmwares);
      // Groups by GuiFirmwareDescriptor.Target, the id prefix before its first underscore.
      FirmwareCollection.GroupDescriptions.Add(new PropertyGroupDescription("Target"));

      Caption = "Firmware database";
      // Overrides the registered default of Choice for pages created through this constructor.
      Mode = ControlMode.Manager;
      InitializeComponent();
    }

    public string SelectedFirmwareName 
    { 
      get { return (string)GetValue(SelectedFirmwareNameProperty); } 
      set { SetValue(SelectedFirmwareNameProperty, value); }
    }

    public ControlMode Mode 
    { 
      get { return (ControlMode)GetValue(ModeProperty); } 
      set { SetValue(ModeProperty, value); }
    }

    public GuiFirmwareDescriptor SelectedFirmware 
    { 
      get { return selectedFirmware; }
      set { 
        selectedFirmware = value; 
        // A null selection leaves SelectedFirmwareName unchanged; GetFirmwareList relies on this
        // to reselect the last firmware after the list command runs.
        if(selectedFirmware != null)
          SelectedFirmwareName = selectedFirmware.Id; 
        RaisePropertyChanged("SelectedFirmware");
      }
    }
    public ListCollectionView FirmwareCollection { get; private set; }

    public GuiFirmwareDatabase DBFirmware
    {
      get { return Zalmerio.FctTool.Gui.MainWindow.MainApp.DBFirmware; }
    }

    private async void ButtonImport_Click(object sender, RoutedEventArgs e)
    {
      string fileName = BrowseForFile.Open("Zip files (*.zip)|*.zip|All files (*.*)|*.*", null);
      if(!string.IsNullOrWhiteSpace(fileName))
      {
        // Runs on a worker thread so the window stays responsive; the list is reloaded only after
        // the import finishes.
        await Task.Run(() => MainWindow.MainCore.Run(new[] { "fw-import", fileName }));
        await GetFirmwareList();
      }
    }

    private async void ButtonDelete_Click(object sender, RoutedEventArgs e)
    {
      if(SelectedFirmware != null)
      {
        await Task.Run(() => MainWindow.MainCore.Run(new[] { "fw-delete", SelectedFirmware.Id}));
        await GetFirmwareList();
      }
    }

    private async void ButtonRefresh_Click(object sender, RoutedEventArgs e)
    {
      await Task.Run(() => MainWindow.MainCore.Run(new[] { "fw-refresh"}));
      await GetFirmwareList();
    }

    private async Task GetFirmwareList()
    {
      // force the SelectedFirmware to be null (whatever its current state)
      SelectedFirmware = null;

      await Task.Run(() => MainWindow.MainCore.Run(new[] { "fw-list"}));
      // Matches the remembered id against the current entries; if nothing matches, the selection
      // stays null. The search is skipped if the selection was set again during the await.
      if(SelectedFirmware == null)
      {
        foreach (var item in DBFirmware.Firmwares)
        {
          if(item.Id == SelectedFirmwareName)
          {
            SelectedFirmware = item;
            return;
          }
        }
      }
    }

    /// <summary>
    /// The list is first read when the page loads.
    /// </summary>
    private async void PageFirmwareDataBase_Loaded(object sender, RoutedEventArgs e)
    {
      await GetFirmwareList();
    }
  }
}
