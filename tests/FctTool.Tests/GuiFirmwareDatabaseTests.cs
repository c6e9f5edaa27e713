/*
 * Checks how a firmware's Target comes from its Id: it is the text before the first underscore,
 * and "NoType" when there is no underscore or the id starts with one.
 */
using Xunit;
using Zalmerio.FctTool.Core;

namespace Zalmerio.FctTool.Gui.Tests
{
    public class GuiFirmwareDatabaseTests
    {
        [Theory]
        [InlineData("AB_2.1", "AB")]
        [InlineData("AB_2_1", "AB")]
        [InlineData("AB2.1", "NoType")]
        [InlineData("_AB2.1", "NoType")]
        public void TargetIsTheIdBeforeTheFirstUnderscore(string id, string target)
        {
            var database = new GuiFirmwareDatabase();
            database.Add(new FirmwareDescriptor { Id = id, Title = "Board", Version = "2.1" });

            Assert.Equal(target, database.Firmwares[0].Target);
        }
    }
}
