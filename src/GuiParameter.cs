/*
 * A bindable model for one labelled input field. It holds a caption, a text value, an error text
 * and a read-only flag. It also exposes views derived from these: the value as a bool, whether an
 * error is set, and whether writing is enabled. Each setter raises change notification for its own
 * property and for the derived property that depends on it. This keeps bindings to either one
 * current.
 */
using System.ComponentModel;

namespace Zalmerio.FctTool.Gui
{
    public class GuiParameter : INotifyPropertyChanged
    {
        public GuiParameter(string caption)
        {
            this.Caption = caption;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string captionText;
        public string Caption
        {
            get
            {
                return captionText;
            }
            set
            {
                captionText = value;
                // Notification is raised on every set, even when the new value equals the old one.
                RaisePropertyChanged("Caption");
            }
        }

        private string valueText;
        public string Value
        {
            get
            {
                return valueText;
            }
            set
            {
                valueText = value;
                RaisePropertyChanged("Value");
                // ValueBool is computed from the same text, so its bindings must be told to
                // refresh as well.
                RaisePropertyChanged("ValueBool");
            }
        }

        public bool ValueBool
        {
            get
            {
                bool bw;

                // bool.TryParse accepts "true" or "false" in any letter case. Null, "1", "yes" and
                // any other text read as false.
                if (bool.TryParse(valueText, out bw))
                {
                    return bw;
                }

                return false;
            }
            set
            {
                // This stores "True" or "False", so reading Value afterwards gives that text.
                valueText = value.ToString();
                RaisePropertyChanged("Value");
                RaisePropertyChanged("ValueBool");
            }
        }

        private string errorText;
        public string Error
        {
            get
            {
                return errorText;
            }
            set
            {
                errorText = value;
                RaisePropertyChanged("Error");
                RaisePropertyChanged("HasError");
            }
        }

        public bool HasError
        {
            get
            {
                // An error made only of whitespace counts as no error.
                return !string.IsNullOrWhiteSpace(this.Error);
            }
        }

        private bool isReadOnly;
        public bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
            set
            {
                isReadOnly = value;
                RaisePropertyChanged("IsReadOnly");
                RaisePropertyChanged("WriteEnable");
            }
        }

        public bool WriteEnable
        {
            get
            {
                // The inverse of IsReadOnly, for bindings that need an enable flag. IsReadOnly's
                // setter raises the notification for it.
                return !isReadOnly;
            }
        }

        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
