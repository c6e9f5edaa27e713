/*
 * The firmware page lets the user pick firmware and a target, then run fw-update, fw-info or file
 * extraction through the core on worker threads. Command events from the core lock the fields
 * while one of these commands runs. They also write back the arguments the core reports. FWUpdate
 * progress drives the page's bar. An update first runs a "?" query to list the update ids the
 * target offers. It asks the user for one only if no "sys.update" entry exists or Advanced is set,
 * and then runs the real update.
 */
using Zalmerio.FctTool.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Zalmerio.FctTool.Gui
{
    /// <summary>
    /// Interaction logic for PageUpdateFirmware.xaml
    /// </summary>
    public partial class PageUpdateFirmware : PageBase
    {
        int progressBarMaxValue;
        int progressBarValue;

        /// <summary>
        /// Restart starts checked and the bar's maximum at 100; the fields are unlocked before the
        /// XAML is loaded.
        /// </summary>
        public PageUpdateFirmware()
        {
            Caption = "Firmware managment";
            Firmware = new GuiParameter("Firmware:");
            Target = new GuiParameter("Target:");
            Restart = new GuiParameter("Restart system");
            Advanced = new GuiParameter("Advanced");
            Restart.ValueBool = true;
            ProgressBarMaxValue = 100;
            EnableControls(true);
            InitializeComponent();
        }

        #region Interface to Core

        public GuiParameter Firmware { get; private set; }
        public GuiParameter Target { get; private set; }
        public GuiParameter Advanced { get; private set; }
        public GuiParameter Restart { get; private set; }

        public int ProgressBarMaxValue
        {
            get { return progressBarMaxValue; }
            set { progressBarMaxValue = value; RaisePropertyChanged("ProgressBarMaxValue"); }
        }

        public int ProgressBarValue
        {
            get { return progressBarValue; }
            set { progressBarValue = value; RaisePropertyChanged("ProgressBarValue"); }
        }

        #endregion

        #region Events from Core

        /// <summary>
        /// Notification about state of commands (eg. start, completed, etc).
        /// Disable all controls while fw-update runs.
        /// </summary>
        internal override void MainCoreCommandTriggerEvent(object sender, CommandTriggerEventArgs args)
        {
            // Only update, get-file and info commands affect this page. Begin and Error copy the
            // core's parsed arguments into the fields. Begin locks the fields, while End, Aborted
            // and Error unlock them. Pause and Resume change nothing.
            if (args.Command == CommandType.FWUpdate
                || args.Command == CommandType.FWGetFile
                || args.Command == CommandType.FWGetInfo)
            {
                switch (args.EventType)
                {
                    case CommandTriggerType.Begin:
                        UpdateControls(args.Command);
                        EnableControls(false);
                        break;
                    case CommandTriggerType.Pause:
                        break;
                    case CommandTriggerType.Resume:
                        break;
                    case CommandTriggerType.End:
                        EnableControls(true);
                        break;
                    case CommandTriggerType.Aborted:
                        EnableControls(true);
                        break;
                    case CommandTriggerType.Error:
                        UpdateControls(args.Command);
                        EnableControls(true);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Update progress bar
        /// </summary>
        internal override void MainCoreProgressTriggerEvent(object sender, ProgressTriggerEventArgs args)
        {
            // Only progress index 0 moves the bar. For example, Init with index 0 and value 512
            // sets the maximum to 512, and a later Change of 256 shows half. Init on any other
            // index resets the bar to 0 of 100.
            if (args.Command == CommandType.FWUpdate)
            {        
                switch (args.EventType)
                {
                    case ProgressTriggerType.Init:
                        if (args.Index == 0)
                        {
                            ProgressBarMaxValue = args.Value;
                            ProgressBarValue = 0;
                        }
                        else
                        {
                            ProgressBarMaxValue = 100;
                            ProgressBarValue = 0;
                        }
                        break;
                    case ProgressTriggerType.Change:
                    case ProgressTriggerType.End:
                        if (args.Index == 0)
                        {
                            ProgressBarValue = args.Value;
                        }
                        break;
                    case ProgressTriggerType.Aborted:
                    default:
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Enable or disable window controls
        /// </summary>
        private void EnableControls(bool enable)
        {
            // Advanced is not locked here, so it stays editable while a command runs.
            Firmware.IsReadOnly = !enable;
            Target.IsReadOnly = !enable;
            Restart.IsReadOnly = !enable;
            EnableEditing = enable;
        }

        private void UpdateControls(CommandType commandType)
        {
            // The core reports its first positional argument as the firmware. For FWUpdate it also
            // reports the target and the --NORESTART switch.
            SettingInfo si = PageBase.MainCore.GetSettingInfo("ARGUMENT[0]");
            if (si != null)
            {
                Firmware.Value = si.Value as string;
                Firmware.Error = si.Error;
            }
            if (commandType == CommandType.FWUpdate)
            {
                si = PageBase.MainCore.GetSettingInfo("ARGUMENT[1]");
                if (si != null)
                {
                    Target.Value = si.Value as string;
                    Target.Error = si.Error;
                }
                si = PageBase.MainCore.GetSettingInfo("--NORESTART");
                if (si != null)
                {
                    // Inverted because the switch means no restart: a true switch unchecks
                    // Restart.
                    Restart.ValueBool = !((bool)si.Value);
                    Restart.Error = si.Error;
                }
            }
        }

        private async void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            await UpdateFirmware();
        }

        /// <summary>
        /// Read before the "?" query runs, because that query's Begin event overwrites the Restart
        /// box.
        /// </summary>
        private async Task<int> UpdateFirmware()
        {
            // Update input arguments
            AdjustArguments();
            // Read before the "?" run, whose Begin refills the box from its own --NORESTART.
            bool restart = Restart.ValueBool;

            // Get update id
            int updateErrorCode = await GetUpdateId();
            // A failed query ends the update and returns its code.
            if (updateErrorCode != 0)
            {
                return updateErrorCode;
            }

            bool advanced = Advanced.ValueBool;
            string updateId = null;
            // Ask for update id if no sys.update defined or advanced mode is enable
            if ((!PageBase.MainApp.DBMiniAntTarget.HasTarget("sys.update")) || advanced)
            {
                WindowMiniAntTargetSelector targetSelectionWindow = new WindowMiniAntTargetSelector();
                targetSelectionWindow.Firmware = Firmware.Value;
                targetSelectionWindow.Caption = "Update ID";
                bool? dialogResult = targetSelectionWindow.ShowDialog();

                if ((dialogResult == true) && (PageBase.MainApp.DBMiniAntTarget.Selected != null))
                {
                    // A confirmed choice without the "sys.update." prefix leaves updateId null, so
                    // no id is passed. For example, "sys.update.full" yields "full".
                    if (PageBase.MainApp.DBMiniAntTarget.Selected.Name.StartsWith("sys.update."))
                    {
                        updateId = PageBase.MainApp.DBMiniAntTarget.Selected.Name.Substring("sys.update.".Length);
                    }
                }
                else
                {
                    // When the dialog is cancelled, this returns the query's code, which is 0
                    // here.
                    return updateErrorCode;
                }
            }

            // Make arguments for update 
            List<string> arguments = new List<string> { "fw-update", Firmware.Value, Target.Value };
            if (updateId != null)
            {
                arguments.Add(updateId);
            }
            if (!restart)
            {
                arguments.Add("--norestart");
            }

            // Clears the output just before the run, which also removes the messages produced by
            // the "?" query.
            PageBase.MainWindow.OutputMessages.Clear();
            // Run fw-update command
            updateErrorCode = await Task.Run(() =>
            {
                return PageBase.MainCore.Run(arguments.ToArray());
            });
            return updateErrorCode;
        }

        /// <summary>
        /// Starts a non-clearing fill of the selectable-item list and runs the "?" query.
        /// MainWindow fills the list from the query's index-2 progress. The worker thread then
        /// polls every 20 ms while the list reports IsFilling, but only if the query returned 0.
        /// </summary>
        private async Task<int> GetUpdateId()
        {
            int resultCode = await Task.Run(() =>
            {   // Clear the list in order to run complete list of possible updateIDs.
                PageBase.MainApp.DBMiniAntTarget.BeginFill(false);
                // Get sys.update... interfaces
                int errorCode = PageBase.MainCore.Run(new string[] { "fw-update", Firmware.Value, Target.Value, "?" });
                // Wait until the list of targets is filled.
                while (errorCode == 0 && PageBase.MainApp.DBMiniAntTarget.IsFilling)
                {                   
                    System.Threading.Thread.Sleep(20);
                }
                return errorCode;
            });
            return resultCode;
        }

        private async Task<int> InfoFirmware()
        {
            // fw-info takes only the firmware argument.
            AdjustArguments();
            PageBase.MainWindow.OutputMessages.Clear();
            int errorCode = await Task.Run(() =>
            {
                return PageBase.MainCore.Run(new string[] { "fw-info", Firmware.Value });
            });
            return errorCode;
        }

        private void ButtonFirmwareBrowse_Click(object sender, RoutedEventArgs e)
        {
            WindowFirmwareList targetList = new WindowFirmwareList();
            targetList.SelectedFirmwareName = Firmware.Value;
            bool? result = targetList.ShowDialog();
            // The field changes only when the dialog is confirmed.
            if (result == true)
            {
                Firmware.Value = targetList.SelectedFirmwareName;
            }
        }

        private void ButtonTargetBrowse_Click(object sender, RoutedEventArgs e)
        {
            WindowTargetList targetList = new WindowTargetList();
            targetList.SelectedTargetAddress = Target.Value;
            bool? result = targetList.ShowDialog();
            if (result == true)
            {
                Target.Value = targetList.SelectedTargetAddress;
            }
        }

        private async void ButtonInfo_Click(object sender, RoutedEventArgs e)
        {
            await InfoFirmware();
        }

        private async void ButtonGetDescriptor_Click(object sender, RoutedEventArgs e)
        {
            AdjustArguments();
            // The result of the extraction is not used here.
            await PageBase.MainWindow.GetFileFromFirmware(Firmware.Value);
        }

        /// <summary>
        /// A null or empty firmware or target becomes a single space, so the argument arrays built
        /// from them never hold null or empty strings.
        /// </summary>
        private void AdjustArguments()
        {
            if (string.IsNullOrEmpty(Firmware.Value))
            {
                Firmware.Value = " ";
            }
            if (string.IsNullOrEmpty(Target.Value))
            {
                Target.Value = " ";
            }
        }
    }
}
