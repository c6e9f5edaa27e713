/*
 * Sets up one shared core and three GUI databases when the application starts, and relays the
 * core's command, message and progress events to the main window. The core can raise these events
 * from worker threads, because pages call it inside Task.Run. Each handler therefore queues the
 * forwarding call on the UI dispatcher and does not run it directly.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Zalmerio.FctTool.Core;

namespace Zalmerio.FctTool.Gui
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // internal core
            MainCore = new ToolCore();

            // register main core
            MainCore.CommandTriggerEvent += new EventHandler<CommandTriggerEventArgs>(MainCoreCommandTriggerEvent);
            // Handlers are attached before the databases are created. Any event raised later is
            // still only queued on the dispatcher, not handled at once.
            MainCore.MessageTriggerEvent += new EventHandler<MessageTriggerEventArgs>(MainCoreMessageTriggerEvent);
            MainCore.ProgressTriggerEvent += new EventHandler<ProgressTriggerEventArgs>(MainCoreProgressTriggerEvent);

            // These are exposed as read-only properties, so pages and windows share one instance
            // of each for the life of the application.
            this.DBFirmware = new GuiFirmwareDatabase();
            this.DBTarget = new GuiTargetDatabase();
            this.DBMiniAntTarget = new GuiMiniAntTargetDatabase();
        }

        public ToolCore MainCore { get; private set; }

        public GuiFirmwareDatabase DBFirmware { get; private set; }

        public GuiTargetDatabase DBTarget { get; private set; }

        public GuiMiniAntTargetDatabase DBMiniAntTarget { get; private set; }

        private void MainCoreProgressTriggerEvent(object sender, ProgressTriggerEventArgs args)
        {
            // BeginInvoke returns without waiting, so the core's thread never blocks on the UI.
            // Calls posted at the same ContextIdle priority run in the order they were posted,
            // after input and rendering work.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                new Action(() =>
                {
                    (App.Current.MainWindow as MainWindow).MainCoreProgressTriggerEvent(sender, args);
                }));
        }

        private void MainCoreMessageTriggerEvent(object sender, MessageTriggerEventArgs args)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                new Action(() =>
                {
                    (App.Current.MainWindow as MainWindow).MainCoreMessageTriggerEvent(sender, args);
                }));
        }

        private void MainCoreCommandTriggerEvent(object sender, CommandTriggerEventArgs args)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                new Action(() =>
                {
                    (App.Current.MainWindow as MainWindow).MainCoreCommandTriggerEvent(sender, args);
                }));
        }
    }

}
