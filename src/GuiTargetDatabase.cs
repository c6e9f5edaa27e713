/*
 * Keeps the bindable list of discovered targets, the scan state shown by the UI, and a set of
 * favorite serial numbers stored as a comma-separated application setting. A scan starts with
 * BeginScan, which empties the list, and ends with EndScan. Each Add wraps a core descriptor, and
 * the wrapper asks the database whether its serial number is a favorite. Toggling a favorite flips
 * the wrapper's flag, then calls back into the database, which updates the set and rewrites the
 * setting.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

using Zalmerio.FctTool.Core;

namespace Zalmerio.FctTool.Gui
{

  public class GuiTargetDatabase : INotifyPropertyChanged
  {
    private bool isScanning = false;
    private int scanProgress = 0;
    private int maxScanProgress = 0;
    /// <summary>
    /// Serial numbers as strings; the set keeps each number once.
    /// </summary>
    private HashSet<string> favoriteList;

    public GuiTargetDatabase()
    {
      Targets = new ObservableCollection<GuiTargetDescriptor>();
      favoriteList = new HashSet<string>();
      // Favorites must be loaded before any target is added, since each new wrapper reads its
      // favorite flag from this set.
      LoadSettings();
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public ObservableCollection<GuiTargetDescriptor> Targets { get; private set; }

    public bool IsScanning 
    {
      get { return isScanning; }
      // AcceptCommand is derived from this flag, so its change is announced here too.
      set { isScanning = value; RaisePropertyChanged("IsScanning"); RaisePropertyChanged("AcceptCommand"); }
    }

    public bool AcceptCommand {
      get { return !IsScanning;}
    }

    public int ScanProgress 
    { 
      get { return scanProgress; } 
      set { scanProgress = value; RaisePropertyChanged("ScanProgress"); }
    }

    public int MaxScanProgress 
    { 
      get { return maxScanProgress; } 
      set { maxScanProgress = value; RaisePropertyChanged("MaxScanProgress"); }
    }

    public int Count 
    { 
      get { return Targets.Count; } 
    }

    public void Clear()
    {
      Targets.Clear();
    }

    public void Add(TargetDescriptor descriptor)
    {
      Targets.Add(new GuiTargetDescriptor(this, descriptor));
    }
    
    public void BeginScan()
    {
      // A repeated call during a scan does nothing, so targets already found are not cleared.
      if(!IsScanning)
      {
        Clear();
        IsScanning = true;
      }
    }
    
    public void EndScan()
    {
      IsScanning = false;
    }
 
    public bool CheckIfFavorite(GuiTargetDescriptor descriptor)
    {
      return favoriteList.Contains(descriptor.SerialNumber);
    }
    
    public void UpdateFavoriteList(GuiTargetDescriptor descriptor)
    {
      string serialNumber = descriptor.SerialNumber;
      bool isFav = favoriteList.Contains(serialNumber);
      // Only a mismatch between the wrapper's flag and the set changes the set and rewrites the
      // setting; a call with nothing to change writes nothing.
      if(descriptor.IsFavorite != isFav)
      {
        if(descriptor.IsFavorite)
          favoriteList.Add(serialNumber);
        else
          favoriteList.Remove(serialNumber);
        
        SaveSettings();
      }
    }
    
    private void LoadSettings()
    {
      favoriteList.Clear();
      // E.g. "12,,34" yields the tokens "12" and "34": empty entries are dropped, and a repeated
      // number is kept once.
      var tokens = Zalmerio.FctTool.Gui.Properties.Settings.Default.FavoriteTarget.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
      foreach(string token in tokens)
      {
        if(!favoriteList.Contains(token))
          favoriteList.Add(token);
      }
    }

    private void SaveSettings()
    {
      StringBuilder sb = new StringBuilder();
      // The written list follows the set's enumeration order, which is unspecified, so it may
      // differ from the order that was loaded.
      foreach(string token in favoriteList)
      {
        if(sb.Length > 0)
          sb.Append(",");
        sb.Append(token);
      }
      Zalmerio.FctTool.Gui.Properties.Settings.Default.FavoriteTarget = sb.ToString();
    }

    private void RaisePropertyChanged(string property)
    {
      if(PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(property));
    }
  }

  public class GuiTargetDescriptor : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    public string ClassName { get; private set; }

    private TargetDescriptor targetDescriptor;
    private bool isFavorite;
    private GuiTargetDatabase parentDatabase;

    public GuiTargetDescriptor(GuiTargetDatabase parent, TargetDescriptor descriptor)
    {
      targetDescriptor = descriptor;
      parentDatabase = parent;
      // Needs targetDescriptor assigned first, since both the class name and the serial number
      // used by the favorite lookup read from it.
      SetClassName();
      if(parentDatabase != null)
        IsFavorite = parentDatabase.CheckIfFavorite(this);
    }

    public string Name { get { return targetDescriptor.Name; } }
    public string Address { get { return targetDescriptor.Address; } }
    public string MACAddress { get { return targetDescriptor.MacAddress; } }
    public string Switch { get { return targetDescriptor.Switch.ToString(); } }
    public string Interface { get { return targetDescriptor.LocalAddress; } }
    public string SerialNumber { get { return targetDescriptor.SerialNumber.ToString(); } }
    public string HWRevision { get { return targetDescriptor.HWRevision.ToString(); } }
    public string SubnetMask { get { return targetDescriptor.IPSubnetMask; } }
    public string Gateway { get { return targetDescriptor.IPGateway; } }
    public bool? UseDHCP { get { return targetDescriptor.IPUseDHCP; } }
    public string ConfiguredIPAddress { get { return targetDescriptor.IPAddress; } }
    public string Error { get { return targetDescriptor.Error; } }
    public bool BootMode { get { return targetDescriptor.BootRunning; } }
    public bool HasError { get { return !string.IsNullOrWhiteSpace(Error); } }

    public bool IsFavorite 
    { 
      get { return isFavorite; } 
      private set { isFavorite = value; RaisePropertyChanged("IsFavorite"); } 
    }

    public void ToggleIsFavorite()
    {
      // The flag is flipped before calling the parent, because UpdateFavoriteList compares the new
      // flag against the set to decide whether to add or remove.
      IsFavorite = !IsFavorite;
      if(parentDatabase != null)
        parentDatabase.UpdateFavoriteList(this);
    }

    private void RaisePropertyChanged(string property)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(property)); 
    }

    private void SetClassName()
    {
      // Uses the text inside the last pair of parentheses, e.g. "Board (XY10)" gives "XY10". If
      // there is no '(' or no ')' after it, the whole name is used, and "x()" gives an empty
      // string.
      int startPos = Name.LastIndexOf('(');
      if(startPos >= 0)
      {
        int endPos = Name.IndexOf(')', startPos);
        if(endPos > startPos)
        {
          ClassName = Name.Substring(startPos + 1, endPos - startPos - 1);
          return;
        }
      }
      ClassName = Name;
    }
  }
}
