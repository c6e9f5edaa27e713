/*
 * Starts the WPF application after installing a resolver that loads two assemblies from embedded
 * resources: the command-line executable, and a library embedded inside that executable. Any other
 * assembly name returns null, so the runtime's normal failure applies.
 */
using System;
using System.IO;
using System.Reflection;

namespace Zalmerio.FctTool.Gui
{

  public static class EntryPoint
  {
    [STAThread]
    public static void Main()
    {
      // Installed before App is created, so references to the embedded assemblies can be resolved
      // when that code first needs them.
      AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
      
      App app = new App();
      app.InitializeComponent();
      app.Run();
    }
    
    internal static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
      string asmName = new AssemblyName(args.Name).Name;

      switch(asmName)
      {
        case "FctTool-cli":
          // If the resource is missing, the switch falls through and the handler returns null.
          Stream strm = Assembly.GetExecutingAssembly().GetManifestResourceStream(@"Zalmerio.FctTool.Gui.Resources." + asmName + ".exe");
          if(strm != null)
          {
            byte[] exebin = new byte[strm.Length];
            strm.Read(exebin, 0, exebin.Length);
            strm.Close();
            return Assembly.Load(exebin);
          }
          break;

        case "ParseArguments":
          strm = Assembly.GetExecutingAssembly().GetManifestResourceStream(@"Zalmerio.FctTool.Gui.Resources." + "FctTool-cli.exe");
          if(strm != null)
          {
            byte[] exebin = new byte[strm.Length];
            strm.Read(exebin, 0, exebin.Length);
            Assembly exeasm = Assembly.Load(exebin);
            strm.Close();

            // The library is read from the resources of the executable just loaded from bytes, not
            // from this assembly.
            strm = exeasm.GetManifestResourceStream(@"Zalmerio.FctTool.Core.Resources." + asmName + ".dll");
            if(strm != null)
            {
              exebin = new byte[strm.Length];
              strm.Read(exebin, 0, exebin.Length);
              strm.Close();
              return Assembly.Load(exebin);
            }
          }
          break;
        }
        return null;
    }
  }

}
