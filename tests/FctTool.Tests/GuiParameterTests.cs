/*
 * Checks that ValueBool and the string Value stay in step: writing the bool stores "True" or
 * "False", and reading it back is true only for text that parses as true.
 */
using Xunit;

namespace Zalmerio.FctTool.Gui.Tests
{
    public class GuiParameterTests
    {
        [Fact]
        public void ValueBoolReadsOnlyTrueOrFalseText()
        {
            var restart = new GuiParameter("Restart system");
            restart.ValueBool = true;
            Assert.Equal("True", restart.Value);
            Assert.True(restart.ValueBool);

            restart.ValueBool = false;
            Assert.Equal("False", restart.Value);

            // Lower-case "true" is read as true, while "yes" and null are read as false.
            restart.Value = "true";
            Assert.True(restart.ValueBool);
            restart.Value = "yes";
            Assert.False(restart.ValueBool);
            restart.Value = null;
            Assert.False(restart.ValueBool);
        }
    }
}
