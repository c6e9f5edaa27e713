/*
 * A page that finds devices by running the core's text commands on a worker thread. It builds
 * "locate" arguments from the scan mode, then shows the found targets grouped by class. It can
 * also identify the selected target, change its IP settings, or open a terminal to it. Scan mode,
 * broadcast mask and IP range are read from and written to the application settings. The selection
 * is tracked by address, so it can be restored after each scan. When a locate command ends or
 * fails, the timeout and interface fields are reloaded from the core.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Zalmerio.FctTool.Core;

namespace Zalmerio.FctTool.Gui
{
    /// <summary>
    /// Interaction logic for PageTargetLocator.xaml
    /// </summary>
    public partial class PageTargetLocator : PageBase
    {
        public PageTargetLocator()
        {
            // Wraps the shared target database's collection and groups its rows by each item's
            // ClassName property.
            TargetCollection = new ListCollectionView(MainWindow.MainApp.DBTarget.Targets);
            TargetCollection.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("ClassName"));

            Caption = "Target locator";

            // These carry only a caption and an error for display. The values actually sent come
            // from the settings-backed CustomBroadcast, IPRangeFrom and IPRangeTo.
            FakeCustomBroadcast = new GuiParameter("Mask:");
            FakeIPRangeFrom = new GuiParameter("From:");
            FakeIPRangeTo = new GuiParameter("To:");

            // Their Value text is passed as --SOURCE and --TIMEOUT, and UpdateControls refreshes
            // it from the core.
            Interface = new GuiParameter("Interface: ");
            Timeout = new GuiParameter("Timeout (ms): ");

            // The parameter objects are plain auto-properties that raise no change notification.
            // They are created before InitializeComponent so XAML bindings find them already set.
            this.InitializeComponent();
        }

        public event Action GridDoubleClick;

        /// <summary>
        /// Keeps the last chosen address, default empty, so the same target can be selected again
        /// after its row objects are replaced by a new scan.
        /// </summary>
        public static readonly DependencyProperty SelectedTargetAddressProperty = DependencyProperty.Register("SelectedTargetAddress", typeof(string), typeof(PageTargetLocator), new UIPropertyMetadata(string.Empty));
        public string SelectedTargetAddress { get { return (string)GetValue(SelectedTargetAddressProperty); } set { SetValue(SelectedTargetAddressProperty, value); } }

        /// <summary>
        /// Read on Loaded to decide whether the page starts a scan by itself.
        /// </summary>
        public enum AutoscanMode
        {
            Off,
            IfEmpty,
            Always,
        }

        public static readonly DependencyProperty AutoscanProperty = DependencyProperty.Register("Autoscan", typeof(AutoscanMode), typeof(PageTargetLocator), new UIPropertyMetadata(AutoscanMode.Off));
        public AutoscanMode Autoscan { get { return (AutoscanMode)GetValue(AutoscanProperty); } set { SetValue(AutoscanProperty, value); } }

        public ListCollectionView TargetCollection { get; private set; }

        private GuiTargetDescriptor selectedTarget = null;
        public GuiTargetDescriptor SelectedTarget
        {
            get
            {
                return selectedTarget;
            }
            // Setting null keeps SelectedTargetAddress unchanged. DiscoverTargets relies on this:
            // it clears the selection and later restores it from the address.
            set
            {
                selectedTarget = value;
                if (selectedTarget != null)
                {
                    SelectedTargetAddress = selectedTarget.Address;
                }
                RaisePropertyChanged("SelectedTarget");
            }
        }

        public enum ScanMode
        {
            Broadcast,
            AutoDirectBroadcast,
            CustomDirectBroadcast,
            IPRange,
        }

        public ScanMode CurrentScanMode
        {
            get
            {
                // The mode is stored as an int in the settings. The value's position in the
                // ScanMode enum is what gets saved.
                return (ScanMode)Zalmerio.FctTool.Gui.Properties.Settings.Default.ScanMode;
            }
            set
            {
                Zalmerio.FctTool.Gui.Properties.Settings.Default.ScanMode = (int)value;
                RaisePropertyChanged("CurrentScanMode");
            }
        }

        public string CustomBroadcast
        {
            get
            {
                return Zalmerio.FctTool.Gui.Properties.Settings.Default.CustomBroadcast;
            }
            set
            {
                Zalmerio.FctTool.Gui.Properties.Settings.Default.CustomBroadcast = value;
                RaisePropertyChanged("CustomBroadcast");
            }
        }

        public string IPRangeFrom
        {
            get
            {
                return Zalmerio.FctTool.Gui.Properties.Settings.Default.IpRangeFrom;
            }
            set
            {
                Zalmerio.FctTool.Gui.Properties.Settings.Default.IpRangeFrom = value;
                RaisePropertyChanged("IPRangeFrom");
            }
        }

        public string IPRangeTo
        {
            get
            {
                return Zalmerio.FctTool.Gui.Properties.Settings.Default.IpRangeTo;
            }
            set
            {
                Zalmerio.FctTool.Gui.Properties.Settings.Default.IpRangeTo = value;
                RaisePropertyChanged("IPRangeTo");
            }
        }

        public GuiParameter FakeCustomBroadcast { get; private set; }

        public GuiParameter FakeIPRangeFrom { get; private set; }

        public GuiParameter FakeIPRangeTo { get; private set; }

        public GuiParameter Interface { get; private set; }

        public GuiParameter Timeout { get; private set; }

        /// <summary>
        /// These events arrive on the UI thread through App's dispatcher forwarding. Only the end
        /// or failure of a locate command refreshes the fields.
        /// </summary>
        internal override void MainCoreCommandTriggerEvent(object sender, CommandTriggerEventArgs args)
        {
            if (args.Command == CommandType.Locate)
            {
                if (args.EventType == CommandTriggerType.End || args.EventType == CommandTriggerType.Error)
                {
                    UpdateControls();
                }
            }
        }

        private async void ButtonScan_Click(object sender, RoutedEventArgs e)
        {
            await DiscoverTargets();
        }

        private async void ButtonIdentify_Click(object sender, RoutedEventArgs e)
        {
            await IdentifyTarget();
        }

        private async void ButtonConfigure_Click(object sender, RoutedEventArgs e)
        {
            await ConfigureTarget();
        }

        /// <summary>
        /// Returns 1 without running the core when a required scan field is empty; otherwise
        /// returns the core's result. Example: IPRange mode with only From filled and Timeout "500"
        /// gives the arguments locate --FROM &lt;from&gt; --TIMEOUT 500.
        /// </summary>
        private async Task<int> DiscoverTargets()
        {
            // Errors from an earlier attempt are cleared first, so only problems found in this run
            // are shown.
            FakeCustomBroadcast.Error = null;
            FakeIPRangeFrom.Error = null;
            FakeIPRangeTo.Error = null;
            SelectedTarget = null;

            var args = new List<string>();

            args.Add("locate");

            switch (CurrentScanMode)
            {
                // Plain broadcast adds no option. AutoDirectBroadcast passes "*" in place of a
                // mask.
                case ScanMode.Broadcast:
                    break;
                case ScanMode.AutoDirectBroadcast:
                    args.Add("--BROADCAST");
                    args.Add("*");
                    break;
                case ScanMode.CustomDirectBroadcast:
                    args.Add("--BROADCAST");
                    if (string.IsNullOrWhiteSpace(CustomBroadcast))
                    {
                        FakeCustomBroadcast.Error = "Missing mask";
                        return 1;
                    }
                    args.Add(CustomBroadcast);
                    break;
                case ScanMode.IPRange:
                    // The range is rejected only when both ends are empty. A single end is sent
                    // alone.
                    if (string.IsNullOrWhiteSpace(IPRangeFrom) && string.IsNullOrWhiteSpace(IPRangeTo))
                    {
                        FakeIPRangeFrom.Error = "Missing start IP address";
                        FakeIPRangeTo.Error = "Missing stop IP address";
                        return 1;
                    }
                    if (!string.IsNullOrWhiteSpace(IPRangeFrom))
                    {
                        args.Add("--FROM");
                        args.Add(IPRangeFrom);
                    }
                    if (!string.IsNullOrWhiteSpace(IPRangeTo))
                    {
                        args.Add("--TO");
                        args.Add(IPRangeTo);
                    }
                    break;
            }

            if (!string.IsNullOrWhiteSpace(Timeout.Value))
            {
                args.Add("--TIMEOUT");
                args.Add(Timeout.Value);
            }

            if (!string.IsNullOrWhiteSpace(Interface.Value))
            {
                args.Add("--SOURCE");
                args.Add(Interface.Value);
            }

            // The core runs off the UI thread so the page stays responsive. Its events come back
            // through the dispatcher.
            var ev = await Task.Run(() => MainCore.Run(args.ToArray()));

            // If a target was selected while the scan ran, that selection is kept. Otherwise the
            // remembered address is looked up in the new results.
            if (SelectedTarget == null)
            {
                SelectTargetFromAddress();
            }

            return ev;
        }

        private async Task<int> IdentifyTarget()
        {
            if (SelectedTarget != null)
            {
                // The target is addressed by its MAC address, through the interface it was found
                // on.
                return await Task.Run(() => MainCore.Run("identify", SelectedTarget.MACAddress, "--source", SelectedTarget.Interface));
            }

            return 0;
        }

        /// <summary>
        /// Opens an IP settings dialog filled with the selected target's values and, on OK, sends
        /// an ifconfig command. Returns 0 when nothing is selected or the dialog is cancelled.
        /// </summary>
        private async Task<int> ConfigureTarget()
        {
            if (SelectedTarget != null)
            {
                var wip = new WindowIPAddressProperties()
                {
                    IPAddress = SelectedTarget.ConfiguredIPAddress,
                    SubnetMask = SelectedTarget.SubnetMask,
                    Gateway = SelectedTarget.Gateway,
                    UseDHCP = SelectedTarget.UseDHCP,
                };

                if (wip.ShowDialog() ?? false)
                {
                    var args = new List<string>();

                    args.Add("ifconfig");

                    args.Add(SelectedTarget.MACAddress);

                    // UseDHCP is a bool?; null counts as static addressing. When DHCP is chosen,
                    // the IP, subnet and gateway fields are not sent.
                    if (wip.UseDHCP ?? false)
                    {
                        args.Add("--dhcp");
                    }
                    else
                    {
                        // Empty fields are left out, so the command includes only the settings the
                        // user filled in.
                        if (!string.IsNullOrWhiteSpace(wip.IPAddress))
                        {
                            args.Add("--ip");
                            args.Add(wip.IPAddress);
                        }
                        if (!string.IsNullOrWhiteSpace(wip.SubnetMask))
                        {
                            args.Add("--subnet");
                            args.Add(wip.SubnetMask);
                        }
                        if (!string.IsNullOrWhiteSpace(wip.Gateway))
                        {
                            args.Add("--gateway");
                            args.Add(wip.Gateway);
                        }
                    }

                    args.Add("--source");
                    args.Add(SelectedTarget.Interface);

                    return await Task.Run(() => MainCore.Run(args.ToArray()));
                }
            }

            return 0;
        }

        private async void PageTargetLocator_Loaded(object sender, RoutedEventArgs e)
        {
            // Always scans on every load. IfEmpty scans only when the database holds no targets.
            // Otherwise the earlier selection is restored without scanning.
            if ((Autoscan == AutoscanMode.Always) || (Autoscan == AutoscanMode.IfEmpty && MainApp.DBTarget.Count == 0))
            {
                await DiscoverTargets();
            }
            else
            {
                SelectTargetFromAddress();
            }
        }

        /// <summary>
        /// Selects the first target whose address matches. With no match, SelectedTarget is left as
        /// it was.
        /// </summary>
        private void SelectTargetFromAddress()
        {
            foreach (var target in MainApp.DBTarget.Targets)
            {
                if (target.Address == SelectedTargetAddress)
                {
                    SelectedTarget = target;
                    break;
                }
            }
        }

        private void ButtonTerminalAutoMode_Click(object sender, RoutedEventArgs e)
        {
            // -1 makes StartTerminal pick the port from the target's boot mode.
            StartTerminal(-1);
        }

        private void ButtonTerminalApplication_Click(object sender, RoutedEventArgs e)
        {
            StartTerminal(1026);
        }

        private void ButtonTerminalDebugger_Click(object sender, RoutedEventArgs e)
        {
            StartTerminal(1025);
        }

        /// <summary>
        /// Starts Winter-s.exe from the same folder as this assembly. Example: a target at host H,
        /// not in boot mode and given -1, gets the arguments /HOST=H:1026 /TCPDIRECT. Nothing is
        /// started when no target is selected.
        /// </summary>
        private void StartTerminal(int port)
        {
            var winterApp = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Winter-s.exe");

            if (SelectedTarget != null)
            {
                if (port < 0)
                {
                    // A target in boot mode gets 1025, the port the Debugger button uses. Any
                    // other target gets 1026, the Application port.
                    port = SelectedTarget.BootMode ? 1025 : 1026;
                }

                Process.Start(winterApp, string.Format("/HOST={0}:{1} /TCPDIRECT", SelectedTarget.Address, port));
            }
        }

        private void ButtonFavorite_Click(object sender, RoutedEventArgs e)
        {
            // Each favourite button carries its row's descriptor in Tag. A Tag of any other type
            // is ignored.
            var guiTarg = (sender as Button).Tag as GuiTargetDescriptor;

            if (guiTarg != null)
            {
                guiTarg.ToggleIsFavorite();
            }
        }

        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Raised for a double-click on any row, with no arguments. Subscribers read
            // SelectedTarget or SelectedTargetAddress themselves.
            if (GridDoubleClick != null)
            {
                GridDoubleClick();
            }
        }

        private void UpdateControls()
        {
            // Setting values that are not strings become null through the "as string" cast.
            var si = MainCore.GetSettingInfo("--TIMEOUT");

            this.Timeout.Value = si.Value as string;
            this.Timeout.Error = si.Error;

            si = MainCore.GetSettingInfo("--SOURCE");

            this.Interface.Value = si.Value as string;
            this.Interface.Error = si.Error;
        }
    }
}
