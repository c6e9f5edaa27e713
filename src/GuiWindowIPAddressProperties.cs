/*
 * Provides an IP settings dialog whose fields bind to the window itself. A converter maps an enum
 * value to a boolean by comparing it with a member name passed as the binding parameter. The DHCP
 * choice is a nullable flag, also exposed as two opposite booleans, and OK closes the dialog only
 * once a choice has been made.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace Zalmerio.FctTool.Gui
{
  
  public class EnumBooleanConverter : System.Windows.Data.IValueConverter 
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var parameterString = parameter as string;
      if (parameterString == null)
        return DependencyProperty.UnsetValue;

      // A value that is not a named member, such as an out-of-range number, yields UnsetValue
      // rather than false.
      if (Enum.IsDefined(value.GetType(), value) == false)
        return DependencyProperty.UnsetValue;

      // E.g. value ControlMode.Manager with parameter "Manager" gives true, and with "Choice"
      // gives false.
      return Enum.Parse(value.GetType(), parameterString).Equals(value);
    }
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var parameterString = parameter as string;
      if (parameterString == null)
        return DependencyProperty.UnsetValue;

      // Returns the parameter's member, whatever the incoming boolean is.
      return Enum.Parse(targetType, parameterString);
    }
  }

  public partial class WindowIPAddressProperties : Window, INotifyPropertyChanged
  {
    private string address;
    private string subnetMask;
    private string gateway;
    private bool? useDHCP;

    public WindowIPAddressProperties()
    {
      // Set before InitializeComponent so bindings declared in the markup resolve against this
      // window's properties.
      DataContext = this;
      InitializeComponent();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public string IPAddress
    {
      get { return address; }
      set { address = value; RaisePropertyChanged("IPAddress"); }
    }

    public string SubnetMask
    {
      get { return subnetMask; }
      set { subnetMask = value; RaisePropertyChanged("SubnetMask"); }
    }

    public string Gateway
    {
      get { return gateway; }
      set { gateway = value; RaisePropertyChanged("Gateway"); }
    }

    public bool? UseDHCP
    {
      get { return useDHCP; }
      set { useDHCP = value; RaisePropertyChanged("UseDHCP"); RaisePropertyChanged("DHCPMode"); RaisePropertyChanged("FixedMode"); }
    }

    /// <summary>
    /// While UseDHCP is null, both this and FixedMode read false. Setting either one fixes UseDHCP
    /// and notifies all three properties.
    /// </summary>
    public bool DHCPMode
    {
      get { return UseDHCP == true; }
      set { UseDHCP = value; }
    }
    public bool FixedMode
    {
      get { return UseDHCP == false; }
      set { UseDHCP = !value; }
    }

    private void RaisePropertyChanged(string property)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(property));
    }

    private void ButtonOk_Click(object sender, RoutedEventArgs e)
    {
      if(UseDHCP != null)
      {
        DialogResult = true;
        Close();
      }
      else
        MessageBox.Show("Please Select DHCP mode");
    }

    private void ButtonCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }

  }
}
