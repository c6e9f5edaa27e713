/*
 * Holds the list of targets as bindable wrappers and tracks which one is selected, raising a
 * change notification whenever the selection moves. Callers bracket a fill with BeginFill and
 * EndFill. By default BeginFill clears the list and the selection first. Each Add then selects the
 * first target if nothing is selected yet.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

using Zalmerio.FctTool.Core;

namespace Zalmerio.FctTool.Gui
{
  public class GuiMiniAntTargetDatabase : INotifyPropertyChanged
  {
    public GuiMiniAntTargetDatabase()
    {
      Targets = new ObservableCollection<GuiMiniAntTargetDescriptor>();
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public ObservableCollection<GuiMiniAntTargetDescriptor> Targets { get; private set; }
    
    private GuiMiniAntTargetDescriptor selectedItem;
    public GuiMiniAntTargetDescriptor Selected
    {
      get { return selectedItem; }
      set 
      {
        selectedItem = value; 
        RaisePropertyChanged("Selected"); 
      }
    }

    /// <summary>
    /// Set only by BeginFill and EndFill, and raises no change notification.
    /// </summary>
    public bool IsFilling { get; private set; }
    public int Count 
    { 
      get { return Targets.Count; } 
    }
    
    public void Clear()
    {
      Targets.Clear();
      Selected = null;
    }
    
    /// <summary>
    /// Linear scan comparing names with ordinal string equality; an empty list gives false.
    /// </summary>
    public bool HasTarget(string targetName)
    {
      foreach (var item in Targets)
      {
        if(item.Name  == targetName)
          return true;
      }
      return false;
    }
    
    public void BeginFill(bool clearDatabase = true)
    {
      if(clearDatabase)
        Clear();
      
      IsFilling = true;
    }
    
    public void EndFill()
    {
      IsFilling = false;
    }
    
    public void Add(MiniAntTargetDescriptor descriptor)
    {
      Targets.Add(new GuiMiniAntTargetDescriptor(descriptor));
      // Because Clear nulls the selection, the first target added after a clearing fill becomes
      // selected, and later additions leave it alone.
      if(Selected == null)
        Selected = Targets[0];
    }
    
    private void RaisePropertyChanged(string property)
    {
      if(PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(property));
    }
  }
    
  public class GuiMiniAntTargetDescriptor
  {
    private MiniAntTargetDescriptor targetDescriptor;

    public GuiMiniAntTargetDescriptor(MiniAntTargetDescriptor descriptor)
    {
      targetDescriptor = descriptor;
    }

    public string Name { get { return targetDescriptor.Name; } }
    public string Title { get { return targetDescriptor.Title; } }
  }
}
