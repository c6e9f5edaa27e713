/*
 * Checks GuiTargetDatabase scanning, class names and favourites. BeginScan clears the list only
 * when no scan is running, and commands are held back until EndScan. The class name is the text in
 * the last brackets of a name. The favourite is kept by serial number in the shared
 * Settings.Default.
 */
using Xunit;
using Zalmerio.FctTool.Core;
using Zalmerio.FctTool.Gui.Properties;

namespace Zalmerio.FctTool.Gui.Tests
{
    public class GuiTargetDatabaseTests
    {
        private static TargetDescriptor Target(string name, int serialNumber)
        {
            return new TargetDescriptor { Name = name, Address = "10.1.1." + serialNumber, SerialNumber = serialNumber };
        }

        [Fact]
        public void ScanClearsOnlyWhenItBegins()
        {
            var database = new GuiTargetDatabase();
            database.Add(Target("Old (AB)", 1));

            // While a scan runs, AcceptCommand is false; a second BeginScan during the scan keeps
            // the board already added.
            database.BeginScan();
            Assert.True(database.IsScanning);
            Assert.False(database.AcceptCommand);
            Assert.Equal(0, database.Count);

            database.Add(Target("Board (AB)", 2));
            database.BeginScan();
            Assert.Equal(1, database.Count);

            database.EndScan();
            Assert.False(database.IsScanning);
            Assert.True(database.AcceptCommand);
        }

        /// <summary>
        /// The last bracket pair wins, so "Unit (A) (B7)" gives B7. Empty brackets give "", and a
        /// name without a closing bracket is kept whole.
        /// </summary>
        [Theory]
        [InlineData("Board (B7)", "B7")]
        [InlineData("Unit (A) (B7)", "B7")]
        [InlineData("Unit ()", "")]
        [InlineData("Unit (B7", "Unit (B7")]
        [InlineData("Unit", "Unit")]
        public void ClassNameIsTheTextInTheLastBrackets(string name, string className)
        {
            var database = new GuiTargetDatabase();
            database.Add(Target(name, 1));

            Assert.Equal(className, database.Targets[0].ClassName);
        }

        [Fact]
        public void FavouritesAreKeptBySerialNumberInTheSettings()
        {
            // Settings.Default is shared by every test, so the favourite is cleared before the
            // test and again in finally, leaving no stored serial number behind.
            Settings.Default.FavoriteTarget = "";
            try
            {
                var database = new GuiTargetDatabase();
                database.Add(Target("Board (AB)", 1001));
                database.Add(Target("Board (AB)", 1002));

                // Toggling the second board stores its serial number as text, and a new database
                // then marks only that board as a favourite.
                database.Targets[1].ToggleIsFavorite();
                Assert.Equal("1002", Settings.Default.FavoriteTarget);

                var later = new GuiTargetDatabase();
                later.Add(Target("Board (AB)", 1001));
                later.Add(Target("Board (AB)", 1002));
                Assert.False(later.Targets[0].IsFavorite);
                Assert.True(later.Targets[1].IsFavorite);

                // Toggling the favourite off stores "", and a fresh database no longer counts the
                // board as a favourite.
                later.Targets[1].ToggleIsFavorite();
                Assert.Equal("", Settings.Default.FavoriteTarget);
                Assert.False(new GuiTargetDatabase().CheckIfFavorite(later.Targets[1]));
            }
            finally
            {
                Settings.Default.FavoriteTarget = "";
            }
        }
    }
}
