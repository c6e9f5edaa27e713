/*
 * Checks the fill cycle of the image list. BeginFill clears the list and its selection unless it
 * is passed false, the first image added after a clear becomes the selection, and EndFill ends the
 * filling state.
 */
using Xunit;
using Zalmerio.FctTool.Core;

namespace Zalmerio.FctTool.Gui.Tests
{
    public class GuiMiniAntTargetDatabaseTests
    {
        /// <summary>
        /// Calls BeginFill with no argument, which the selection tests rely on to start from an
        /// empty list.
        /// </summary>
        private static GuiMiniAntTargetDatabase Filled(params string[] names)
        {
            var database = new GuiMiniAntTargetDatabase();
            database.BeginFill();
            foreach (string name in names)
            {
                database.Add(new MiniAntTargetDescriptor { Name = name, Title = "1 bytes" });
            }
            database.EndFill();
            return database;
        }

        [Fact]
        public void FirstAddedTargetStaysSelected()
        {
            var database = Filled("sys.update", "sys.update.boot");

            Assert.Equal(2, database.Count);
            Assert.Equal("sys.update", database.Selected.Name);
        }

        [Fact]
        public void BeginFillWithoutClearingKeepsTheListUntilEndFill()
        {
            var database = Filled("getfile.config.ini");

            // With false, the earlier entry and its selection stay in place while IsFilling is
            // true.
            database.BeginFill(false);
            Assert.True(database.IsFilling);
            Assert.Equal(1, database.Count);
            Assert.Equal("getfile.config.ini", database.Selected.Name);

            database.EndFill();
            Assert.False(database.IsFilling);
        }

        [Fact]
        public void BeginFillClearsTheListAndTheSelection()
        {
            var database = Filled("sys.update");

            database.BeginFill(true);

            Assert.Equal(0, database.Count);
            Assert.Null(database.Selected);
            // After the clear, the first image added takes the empty selection.
            database.Add(new MiniAntTargetDescriptor { Name = "sys.update.boot" });
            Assert.Equal("sys.update.boot", database.Selected.Name);
        }

        [Fact]
        public void HasTargetMatchesTheExactNameOnly()
        {
            // "Sys.Update" and "sys.update.boot" do not count as "sys.update", so the match is
            // exact and case-sensitive; an empty list has no target at all.
            Assert.False(Filled("sys.update.boot", "Sys.Update").HasTarget("sys.update"));
            Assert.True(Filled("sys.update.boot", "sys.update").HasTarget("sys.update"));
            Assert.False(Filled().HasTarget("sys.update"));
        }
    }
}
