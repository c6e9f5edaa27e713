/*
 * Calls the AssemblyResolve handler directly with a null sender. It expects an assembly containing
 * ToolCore for the name FctTool-cli, and null for any other name.
 */
using System;
using Xunit;

namespace Zalmerio.FctTool.Gui.Tests
{
    public class EntryPointTests
    {
        [Fact]
        public void ResolverLoadsTheEmbeddedCoreAndNothingElse()
        {
            var core = EntryPoint.CurrentDomain_AssemblyResolve(null, new ResolveEventArgs("FctTool-cli, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));

            Assert.NotNull(core);
            Assert.NotNull(core.GetType("Zalmerio.FctTool.Core.ToolCore"));
            Assert.Null(EntryPoint.CurrentDomain_AssemblyResolve(null, new ResolveEventArgs("Other, Version=1.0.0.0")));
        }
    }
}
