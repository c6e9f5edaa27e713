/*
 * Base class for the pages shown in the main window. Each page binds to itself and reaches the
 * application, core and main window through static accessors. The three virtual core-event hooks
 * do nothing here; MainWindow calls them on every page for each core event, and pages override
 * only the ones they need. Caption and EnableEditing notify bindings on every assignment.
 */
using Zalmerio.FctTool.Core;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Zalmerio.FctTool.Gui
{
    public class PageBase : UserControl, INotifyPropertyChanged
    {
        private string captionText;
        private bool enableEditing;

        public PageBase()
        {
            // Setting DataContext to the page itself lets its XAML bind directly to Caption,
            // EnableEditing and subclass properties.
            DataContext = this;
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public static App MainApp
        {
            get { return Application.Current as App; }
        }

        public static ToolCore MainCore
        {
            get { return MainApp.MainCore; }
        }

        public static MainWindow MainWindow
        {
            // Returns null when the application's main window is not a MainWindow.
            get { return MainApp.MainWindow as MainWindow; }
        }

        public string Caption
        {
            get { return captionText; }
            set { captionText = value; RaisePropertyChanged("Caption"); }
        }

        public bool EnableEditing
        {
            get { return enableEditing; }
            set { enableEditing = value; RaisePropertyChanged("EnableEditing"); }
        }

        #endregion

        #region Events from Core

        /// <summary>
        /// Default no-op, so subclasses override only the events they react to.
        /// </summary>
        internal virtual void MainCoreProgressTriggerEvent(object sender, ProgressTriggerEventArgs args)
        {
        }

        internal virtual void MainCoreMessageTriggerEvent(object sender, MessageTriggerEventArgs args)
        {
        }

        internal virtual void MainCoreCommandTriggerEvent(object sender, CommandTriggerEventArgs args)
        {
        }

        #endregion

        #region Frontend

        /// <summary>
        /// Notifies the PropertyChanged event.
        /// </summary>
        /// <param name="property">The property, whos value has changed.</param>
        protected void RaisePropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }

    public enum TextMessageLevel
    {
        Message,
        Warning,
        Error
    }
}
