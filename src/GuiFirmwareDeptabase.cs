/*
 * Wraps core firmware descriptors in objects a WPF view can bind to. They are kept in an
 * observable collection so the UI sees each addition and clear. Each wrapper passes through title,
 * version and id, and derives a target group from the id.
 */
using System;
using System.Collections.ObjectModel;

using Zalmerio.FctTool.Core;

namespace Zalmerio.FctTool.Gui
{
  public class GuiFirmwareDatabase
  {
    public GuiFirmwareDatabase()
    {
      Firmwares = new ObservableCollection<GuiFirmwareDescriptor>();
      LastExportFileDirectory = @"C:\Temp";
    }
    
    public ObservableCollection<GuiFirmwareDescriptor> Firmwares { get; private set; }
    
    public string LastExportFileDirectory { get; set; }

    public void Clear()
    {
      Firmwares.Clear();
    }

    public void Add(FirmwareDescriptor descriptor)
    {
      Firmwares.Add(new GuiFirmwareDescriptor(descriptor));
    }
  }

  public class GuiFirmwareDescriptor
  {
    private FirmwareDescriptor firmwareDescriptor;
    public GuiFirmwareDescriptor(FirmwareDescriptor descriptor)
    {
      firmwareDescriptor = descriptor;
    }
    public string Title { get { return firmwareDescriptor.Title; } }
    public string Version { get { return firmwareDescriptor.Version; } }
    public string Id { get { return firmwareDescriptor.Id; } }
    /// <summary>
    /// Takes the id text before its first underscore, e.g. "abc_1.2" gives "abc". Ids without an
    /// underscore, or starting with one, fall back to "NoType".
    /// </summary>
    public string Target 
    { 
      get 
      { 
        int posStart = Id.IndexOf('_');
        if(posStart > 0)
          return Id.Substring(0, posStart);
        else
          return "NoType";
      }
    }
  }
}
