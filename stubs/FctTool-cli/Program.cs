// Replacement for the maker's FctTool-cli.exe: runs one command given on the command line.
using System;

namespace Zalmerio.FctTool.Core
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ToolCore core = new ToolCore();
            core.MessageTriggerEvent += (sender, e) => Console.WriteLine(e.EventType == MessageTriggerType.Message ? e.Message : e.EventType + ": " + e.Message);
            return core.Run(args);
        }
    }
}
