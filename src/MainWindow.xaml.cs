/*
 * Hosts the three pages and the output message list, and routes every event from the core through
 * them. Progress, message and command events reach each page in Pages first. The window then fills
 * the shared firmware, target and selectable-item lists on App, appends messages, or switches tab.
 * When the program starts with arguments, Loaded runs them through the core on a worker thread.
 * startedFromCommandLine then lets only the first Begin command event choose the visible tab.
 * GetFileFromFirmware chains a selection dialog, a folder prompt and a core run into one call used
 * by the update page.
 */
using Zalmerio.FctTool.Core;
using Zalmerio.FctTool.Gui.Properties;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace Zalmerio.FctTool.Gui
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound to the tab control's SelectedIndex, so 0 selects the first page in Pages, 1 the
        /// second and 2 the third.
        /// </summary>
        int mainTabIndex;
        /// <summary>
        /// Set in MainWindow_Loaded when arguments were given and cleared on the first Begin
        /// command event, so later commands never move the tab.
        /// </summary>
        bool startedFromCommandLine;

        /// <summary>
        /// The order of Pages fixes the tab indices used elsewhere: 0 is the target locator, 1 the
        /// firmware database and 2 the update page.
        /// </summary>
        public MainWindow()
        {
            OutputMessages = new ObservableCollection<TextMessage>();
            Pages = new ObservableCollection<PageBase>();
            Pages.Add(new PageTargetLocator());
            Pages.Add(new PageFirmwareDatabase());
            Pages.Add(new PageUpdateFirmware());
            InitializeComponent();
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The 'as' cast yields null when the running application is not of type App.
        /// </summary>
        public static App MainApp
        {
            get { return Application.Current as App; }
        }

        public static ToolCore MainCore
        {
            get { return PageBase.MainApp.MainCore; }
        }

        public int MainTabIndex
        {
            get { return mainTabIndex; }
            // Raises the notification on every assignment, even when the value is unchanged.
            set { mainTabIndex = value; RaisePropertyChanged("MainTabIndex"); }
        }

        #region Interface to Core

        public ObservableCollection<PageBase> Pages { get; private set; }

        public ObservableCollection<TextMessage> OutputMessages { get; private set; }

        /// <summary>
        /// Pages see the event before the shared lists change. FWGetFile progress on index 0 and
        /// FWUpdate progress on index 2 fill the selectable-item list. For example, FWUpdate
        /// progress on index 0 only drives the update page's bar, because ProcessAntTargetListArgs
        /// ignores it here.
        /// </summary>
        public void MainCoreProgressTriggerEvent(object sender, ProgressTriggerEventArgs args)
        {
            foreach (PageBase page in Pages)
            {
                page.MainCoreProgressTriggerEvent(sender, args);
            }
            switch (args.Command)
            {
                case CommandType.FWList:
                    ProcessFWListArgs(args);
                    break;
                case CommandType.Locate:
                    ProcessLocatetArgs(args);
                    break;
                case CommandType.FWGetFile:
                    ProcessAntTargetListArgs(args, 0);
                    break;
                case CommandType.FWUpdate:
                    ProcessAntTargetListArgs(args, 2);
                    break;
            }
        }

        /// <summary>
        /// Each message is appended and then scrolled into view, so the newest entry stays visible
        /// in outputControls.
        /// </summary>
        public void MainCoreMessageTriggerEvent(object sender, MessageTriggerEventArgs args)
        {
            foreach (PageBase page in Pages)
            {
                page.MainCoreMessageTriggerEvent(sender, args);
            }

            // Add Message to output window
            TextMessage message = new TextMessage(args.EventType, args.Message);
            OutputMessages.Add(message);
            outputControls.ScrollIntoView(message);
        }

        /// <summary>
        /// On the first Begin of a command-line run, Locate shows tab 0 and FWUpdate shows tab 2;
        /// other commands leave the current tab as it is.
        /// </summary>
        public void MainCoreCommandTriggerEvent(object sender, CommandTriggerEventArgs args)
        {
            foreach (PageBase page in Pages)
            {
                page.MainCoreCommandTriggerEvent(sender, args);
            }
            // Goto Update Page
            if (startedFromCommandLine && args.EventType == CommandTriggerType.Begin)
            {
                // Cleared before the switch, so the first Begin consumes the flag whatever its
                // command, including None or one that changes no tab.
                startedFromCommandLine = false;
                switch (args.Command)
                {
                    case CommandType.None:
                        break;
                    case CommandType.Locate:
                        MainTabIndex = 0;
                        break;
                    case CommandType.FWUpdate:
                        MainTabIndex = 2;
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns 1 when the dialog is not confirmed, nothing is selected or no folder is chosen;
        /// otherwise it returns the core's result for the fw-getfile run.
        /// </summary>
        internal async Task<int> GetFileFromFirmware(string firmwareID)
        {
            int errorCode = 1;
            WindowMiniAntTargetSelector targetSelectionWindow = new WindowMiniAntTargetSelector();
            targetSelectionWindow.Firmware = firmwareID;
            targetSelectionWindow.Caption = "File to extract";
            targetSelectionWindow.CoreCommand = new string[] { "fw-getfile", firmwareID, "?" };
            bool? dialogResult = targetSelectionWindow.ShowDialog();

            if ((dialogResult == true) && (MainApp.DBMiniAntTarget.Selected != null))
            {
                // Drops the first eight characters, the length of "getfile."; for example, a
                // selected name "getfile.abc" gives the id "abc".
                string fileId = MainApp.DBMiniAntTarget.Selected.Name.Substring("getfile.".Length);
                string directoryName = BrowseForDirectory.Browse("Select folder to save the selected files", PageBase.MainApp.DBFirmware.LastExportFileDirectory);

                if (!string.IsNullOrWhiteSpace(directoryName))
                {
                    // The chosen folder is stored before the run starts, so it becomes the default
                    // for the next browse even if the run fails.
                    PageBase.MainApp.DBFirmware.LastExportFileDirectory = directoryName;
                   
                    // The core run blocks, so it goes to a thread-pool thread; the await returns
                    // to the caller's context before errorCode is returned.
                    await Task.Run(() =>
                    {
                        errorCode = MainCore.Run(new string[] { "fw-getfile", firmwareID, fileId, directoryName });
                    });
                }
            }
            return errorCode;
        }
        
        #region Frontend

        private void RaisePropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
        
        /// <summary>
        /// Element 0 of GetCommandLineArgs is the program itself, so a length above 1 means real
        /// arguments exist.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            PrintWindowTitle();
            string[] commandLineArgs = Environment.GetCommandLineArgs();

            if (commandLineArgs.Length > 1)
            {
                startedFromCommandLine = true;
                // Skips the program path; for example, "tool fw-update a b" becomes { "fw-update",
                // "a", "b" }. The core's return value is discarded.
                var argsSegment = new ArraySegment<string>(commandLineArgs, 1, commandLineArgs.Length - 1);
                await Task.Run(() =>
                {
                    return MainCore.Run(argsSegment.ToArray());
                });
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Persists the user-scoped settings each time the window closes.
            Settings.Default.Save();
        }

        private void PrintWindowTitle()
        {
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string title = string.Format(CultureInfo.InvariantCulture, "{0} - {1} - Ver. {2}", fileVersionInfo.CompanyName, fileVersionInfo.ProductName, fileVersionInfo.ProductVersion);
            // The resource string in parentheses is added only when the file version and product
            // version strings differ.
            if (string.Compare(fileVersionInfo.FileVersion, fileVersionInfo.ProductVersion) != 0)
            {
                title += string.Format(" ({0})", Zalmerio.FctTool.Gui.Properties.Resources.hgversion);
            }
            Title = title;
        }

        /// <summary>
        /// Init empties the firmware list. Each Change treats args.Value as an index into the
        /// core's firmware descriptors and adds the one found. Null lookups are skipped, and End
        /// does nothing.
        /// </summary>
        private void ProcessFWListArgs(ProgressTriggerEventArgs args)
        {
            switch (args.EventType)
            {
                case ProgressTriggerType.Init:
                    MainApp.DBFirmware.Clear();
                    break;
                case ProgressTriggerType.Change:
                    FirmwareDescriptor fd = PageBase.MainCore.GetFirmwareDescriptorByIndex(args.Value);
                    if (fd != null)
                    {
                        MainApp.DBFirmware.Add(fd);
                    }
                    break;
                case ProgressTriggerType.End:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Index 0 is the target scan itself and index 1 a numeric progress. Init 0 starts the scan
        /// and Init 1 sets its maximum. Change 0 adds the target at args.Value and Change 1 moves
        /// the progress. An End on any index ends the scan.
        /// </summary>
        private void ProcessLocatetArgs(ProgressTriggerEventArgs args)
        {
            switch (args.EventType)
            {
                case ProgressTriggerType.Init:
                    switch (args.Index)
                    {
                        case 0:// Scan for available client targets.
                            MainApp.DBTarget.BeginScan();
                            break;
                        case 1:
                            MainApp.DBTarget.MaxScanProgress = args.Value;
                            break;
                        default:
                            break;
                    }
                    break;
                case ProgressTriggerType.Change:
                    switch (args.Index)
                    {
                        case 0:// Scan for available client targets.
                            TargetDescriptor targetDescriptor = PageBase.MainCore.GetTargetDescriptorByIndex(args.Value);
                            if (targetDescriptor != null)
                            {
                                MainApp.DBTarget.Add(targetDescriptor);
                            }
                            break;
                        case 1:
                            MainApp.DBTarget.ScanProgress = args.Value;
                            break;
                        default:
                            break;
                    }
                    break;
                case ProgressTriggerType.End:
                    MainApp.DBTarget.EndScan();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only events whose Index equals progressIndex touch the list. Init begins a fill with
        /// true, in contrast to the false passed by the update page's query. Each Change adds the
        /// descriptor found at args.Value, and End completes the fill.
        /// </summary>
        private void ProcessAntTargetListArgs(ProgressTriggerEventArgs args, int progressIndex)
        {
            if (args.Index == progressIndex)
            {
                switch (args.EventType)
                {
                    case ProgressTriggerType.Init:
                        MainApp.DBMiniAntTarget.BeginFill(true);
                        break;
                    case ProgressTriggerType.Change:
                        MiniAntTargetDescriptor targetDescriptor = PageBase.MainCore.GetMiniAntTargetDescriptorByIndex(args.Value);
                        if (targetDescriptor != null)
                        {
                            MainApp.DBMiniAntTarget.Add(targetDescriptor);
                        }
                        break;
                    case ProgressTriggerType.End:
                        MainApp.DBMiniAntTarget.EndFill();
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
