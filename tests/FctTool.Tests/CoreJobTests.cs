/*
 * Drives ToolCore with argument arrays the way the GUI pages do, then checks the exit code, the
 * captured messages, progress and command events, and the per-setting errors from GetSettingInfo.
 * Each test instance gets its own temporary data folder, seeded with targets.txt before the core
 * is built. Run clears the captured lists before each command, so every assertion sees only the
 * latest command's events. Listed maps the Change progress events of one index back to descriptors
 * through the core's ByIndex getters. Package builds firmware zips whose first entry is
 * firmware.txt, holding a title and a version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;
using Zalmerio.FctTool.Core;

namespace Zalmerio.FctTool.Gui.Tests
{
    /// <summary>
    /// The jobs as the pages run them: a command, then the core's events and lists. The core keeps
    /// its data in a temporary folder (XDG_DATA_HOME, which Mono reads for LocalApplicationData).
    /// </summary>
    public class CoreJobTests : IDisposable
    {
        /// <summary>
        /// Semicolon-separated board records on two subnets, with a '#' line and a blank line among
        /// them; the ifconfig test later checks that the '#' line is still in the file. Every name
        /// is "Board " plus one letter plus a bracketed class, so the locate test reads the board
        /// letter at index 6.
        /// </summary>
        private const string Targets =
            "# two subnets, two interfaces\n" +
            "Board A (AB);10.1.1.10;00:11:22:33:44:01;10.1.1.1;1001;3;1;10.1.1.10;255.255.255.0;10.1.1.254;false;false;\n" +
            "Board B (AB);10.1.1.20;00:11:22:33:44:02;10.1.1.1;1002;3;2;;;;true;true;\n" +
            "\n" +
            "Board C (CD);10.1.2.30;00:11:22:33:44:03;10.1.2.1;1003;4;0;10.1.2.30;255.255.255.0;10.1.2.254;;false;\n" +
            "Board D (CD);10.1.2.40;00:11:22:33:44:04;10.1.2.1;1004;4;0;;;;false;false;checksum error\n";

        /// <summary>
        /// A GUID in "N" format, 32 hex digits with no hyphens, gives every test instance its own
        /// folder; Dispose deletes the whole tree afterwards.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "FctTool.Tests." + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The core's data folder under LocalApplicationData; the tests look for its Firmware and
        /// received subfolders here.
        /// </summary>
        private readonly string data;
        /// <summary>
        /// Only the message text is kept; the handlers attached in NewCore add to these three
        /// lists, and Run empties them.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        private readonly List<ProgressTriggerEventArgs> progress = new List<ProgressTriggerEventArgs>();
        private readonly List<CommandTriggerType> commandEvents = new List<CommandTriggerType>();
        private ToolCore core;

        /// <summary>
        /// The order matters: XDG_DATA_HOME must be set before GetFolderPath resolves
        /// LocalApplicationData, and targets.txt must be written before the core is created.
        /// </summary>
        public CoreJobTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FctTool");
            // If the platform ignores the variable, the test fails here instead of writing into
            // the user's real data folder.
            Assert.StartsWith(folder, data);
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "targets.txt"), Targets);
            core = NewCore();
        }

        /// <summary>
        /// xUnit calls this after each test; the recursive delete removes the packages, the core's
        /// data and anything it received.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private ToolCore NewCore()
        {
            var created = new ToolCore();
            created.MessageTriggerEvent += (sender, e) => messages.Add(e.Message);
            created.ProgressTriggerEvent += (sender, e) => progress.Add(e);
            created.CommandTriggerEvent += (sender, e) => commandEvents.Add(e.EventType);
            return created;
        }

        /// <summary>
        /// Returns the core's exit code, which the tests treat as success only when it is 0.
        /// </summary>
        private int Run(params string[] args)
        {
            messages.Clear();
            progress.Clear();
            commandEvents.Clear();
            return core.Run(args);
        }

        /// <summary>
        /// Keeps only Change events on the given index and passes each Value to byIndex; for
        /// example, values 0 and 1 on index 0 become the first two listed descriptors. Other event
        /// types, and events on other indexes, are skipped.
        /// </summary>
        private List<T> Listed<T>(int index, Func<int, T> byIndex)
        {
            return progress.Where(p => p.Index == index && p.EventType == ProgressTriggerType.Change).Select(p => byIndex(p.Value)).ToList();
        }

        /// <summary>
        /// Writes folder/&lt;id&gt;.zip with firmware.txt first ("Title=Board &lt;id&gt;", then the
        /// version) and each further entry filled by Content. The ZipArchive owns the file stream
        /// and closes it on dispose, so the zip is complete when the path is returned.
        /// </summary>
        private string Package(string id, string version, params string[] entries)
        {
            string path = Path.Combine(folder, id + ".zip");
            using (var package = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                foreach (string entry in new[] { "firmware.txt" }.Concat(entries))
                {
                    using (var writer = new StreamWriter(package.CreateEntry(entry).Open()))
                    {
                        writer.Write(entry == "firmware.txt" ? "Title=Board " + id + "\nVersion=" + version + "\n" : Content(entry));
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// The entry name plus ';', repeated 1000 times, so the length is (name length + 1) × 1000:
        /// "config.ini" gives 11000 characters, and "sys.update.boot" gives 16000. The text is
        /// ASCII, so the byte count matches.
        /// </summary>
        private static string Content(string entry)
        {
            return string.Concat(Enumerable.Repeat(entry + ";", 1000));
        }

        /// <summary>
        /// The error text the core attached to a setting or to a positional "ARGUMENT[n]", or null
        /// when there is none.
        /// </summary>
        private string Error(string setting)
        {
            return core.GetSettingInfo(setting).Error;
        }

        /// <summary>
        /// The expected listing shows the title "Board &lt;id&gt;" from firmware.txt and a target
        /// equal to the id's text before the underscore.
        /// </summary>
        [Fact]
        public void FirmwareDatabaseImportsListsDeletesAndRefreshes()
        {
            Assert.Equal(0, Run("fw-import", Package("AB_2.1", "2.1", "config.ini")));
            Assert.Equal(0, Run("fw-import", Package("CD_1.0", "1.0")));
            Assert.Equal(0, Run("fw-list"));
            var database = new GuiFirmwareDatabase();
            Listed(0, core.GetFirmwareDescriptorByIndex).ForEach(database.Add);
            Assert.Equal(new[] { "AB_2.1 Board AB_2.1 2.1 AB", "CD_1.0 Board CD_1.0 1.0 CD" },
                database.Firmwares.Select(f => f.Id + " " + f.Title + " " + f.Version + " " + f.Target));

            Assert.Equal(0, Run("fw-info", "AB_2.1"));
            Assert.Contains(messages, m => m.Contains("config.ini") && m.Contains(Content("config.ini").Length + " bytes"));

            Assert.Equal(0, Run("fw-delete", "CD_1.0"));
            Package("EF_3.0", "3.0");
            // Putting a package straight into the Firmware folder skips import, so fw-list must
            // not show EF_3.0 until fw-refresh has run.
            File.Copy(Path.Combine(folder, "EF_3.0.zip"), Path.Combine(data, "Firmware", "EF_3.0.zip"));
            Run("fw-list");
            Assert.Equal(new[] { "AB_2.1" }, Listed(0, core.GetFirmwareDescriptorByIndex).Select(f => f.Id));
            Assert.Equal(0, Run("fw-refresh"));
            Run("fw-list");
            Assert.Equal(new[] { "AB_2.1", "EF_3.0" }, Listed(0, core.GetFirmwareDescriptorByIndex).Select(f => f.Id));
            // On disk, CD_1.0 is gone after fw-delete and EF_3.0 is kept after the refresh.
            Assert.Equal(new[] { "AB_2.1", "EF_3.0" }, Directory.GetFiles(Path.Combine(data, "Firmware")).Select(Path.GetFileNameWithoutExtension).OrderBy(f => f));
        }

        [Fact]
        public void FirmwareCommandsRefuseWhatIsNoPackageOrUnknown()
        {
            // A text file with a .zip name, so the error must come from its content rather than
            // from its extension.
            string bogus = Path.Combine(folder, "bogus.zip");
            File.WriteAllText(bogus, "no zip");
            Assert.NotEqual(0, Run("fw-import", bogus));
            Assert.Contains("no firmware package", Error("ARGUMENT[0]"));
            Assert.Equal(CommandTriggerType.Error, commandEvents.Last());
            Assert.NotEqual(0, Run("fw-delete", "XY_1.0"));
            Assert.NotNull(Error("ARGUMENT[0]"));
            // An id of only whitespace is refused on the first argument.
            Assert.NotEqual(0, Run("fw-info", " "));
            Assert.NotNull(Error("ARGUMENT[0]"));
            Assert.NotEqual(0, Run("no-such-command"));
            Assert.NotEqual(0, Run("fw-list", "--no-such-option"));
            // Assert.Single requires the unknown option to raise exactly one command event, and
            // that event must be an Error.
            Assert.Equal(CommandTriggerType.Error, Assert.Single(commandEvents));
        }

        [Fact]
        public void UpdateListsTheImagesAndSendsTheChosenOne()
        {
            string package = Package("AB_2.1", "2.1", "sys.update", "sys.update.boot", "config.ini", "readme.txt");
            Run("fw-import", package);

            // "?" as the image argument lists the package's images on progress index 2 instead of
            // sending one. Only the sys.update entries are listed, config.ini and readme.txt are
            // not, and --NORESTART reads false after the listing.
            Assert.Equal(0, Run("fw-update", "AB_2.1", "10.1.1.10", "?"));
            var images = new GuiMiniAntTargetDatabase();
            Listed(2, core.GetMiniAntTargetDescriptorByIndex).ForEach(images.Add);
            Assert.Equal(new[] { "sys.update", "sys.update.boot" }, images.Targets.Select(t => t.Name));
            Assert.Equal(false, core.GetSettingInfo("--NORESTART").Value);

            // "boot" selects sys.update.boot. At 16000 bytes it is reported on index 0 in steps of
            // 4096: 4096, 8192, 12288 and then the 16000 remainder.
            Assert.Equal(0, Run("fw-update", "AB_2.1", "10.1.1.10", "boot", "--norestart"));
            string received = Path.Combine(data, "received", "10.1.1.10");
            Assert.Equal(Content("sys.update.boot"), File.ReadAllText(Path.Combine(received, "sys.update.boot")));
            Assert.Equal(new[] { 4096, 8192, 12288, 16000 }, Listed(0, v => v));
            Assert.Equal(16000, progress.Last().Value);
            Assert.Equal(true, core.GetSettingInfo("--NORESTART").Value);
            Assert.Contains(messages, m => m.Contains("does not restart"));

            // A package path can stand in for an imported id. With no image argument, sys.update
            // is sent, and without --norestart no "does not restart" message appears.
            Assert.Equal(0, Run("fw-update", package, "10.1.1.10"));
            Assert.Equal(Content("sys.update"), File.ReadAllText(Path.Combine(received, "sys.update")));
            Assert.DoesNotContain(messages, m => m.Contains("does not restart"));
        }

        [Fact]
        public void UpdatePutsEachErrorOnItsArgument()
        {
            Run("fw-import", Package("AB_2.1", "2.1", "sys.update.boot"));

            // Each failure is put on its own argument: a blank id on ARGUMENT[0], an address that
            // is not in targets.txt on ARGUMENT[1] with ARGUMENT[0] cleared, and a missing image
            // argument on ARGUMENT[2].
            Assert.NotEqual(0, Run("fw-update", " ", " ", "?"));
            Assert.NotNull(Error("ARGUMENT[0]"));
            Assert.NotEqual(0, Run("fw-update", "AB_2.1", "10.9.9.9", "?"));
            Assert.Null(Error("ARGUMENT[0]"));
            Assert.NotNull(Error("ARGUMENT[1]"));
            Assert.NotEqual(0, Run("fw-update", "AB_2.1", "10.1.1.10"));
            Assert.NotNull(Error("ARGUMENT[2]"));
            // None of these runs may create the received folder.
            Assert.False(Directory.Exists(Path.Combine(data, "received")));
        }

        [Fact]
        public void GetFileListsAndExtractsTheOtherEntries()
        {
            Run("fw-import", Package("AB_2.1", "2.1", "sys.update", "config.ini", "readme.txt"));

            // "?" lists the entries that are not images, each named with a "getfile." prefix, on
            // index 0.
            Assert.Equal(0, Run("fw-getfile", "AB_2.1", "?"));
            Assert.Equal(new[] { "getfile.config.ini", "getfile.readme.txt" }, Listed(0, core.GetMiniAntTargetDescriptorByIndex).Select(t => t.Name));

            Assert.Equal(0, Run("fw-getfile", "AB_2.1", "config.ini", folder));
            Assert.Equal(Content("config.ini"), File.ReadAllText(Path.Combine(folder, "config.ini")));
            // An image entry cannot be extracted (ARGUMENT[1]), and a destination folder that does
            // not exist is refused (ARGUMENT[2]).
            Assert.NotEqual(0, Run("fw-getfile", "AB_2.1", "sys.update", folder));
            Assert.NotNull(Error("ARGUMENT[1]"));
            Assert.NotEqual(0, Run("fw-getfile", "AB_2.1", "config.ini", Path.Combine(folder, "missing")));
            Assert.NotNull(Error("ARGUMENT[2]"));
        }

        [Theory]
        [InlineData("A B C D")]
        [InlineData("A B C D", "--BROADCAST", "*")]
        [InlineData("C D", "--BROADCAST", "10.1.2.255")]
        [InlineData("B C", "--FROM", "10.1.1.15", "--TO", "10.1.2.35")]
        [InlineData("C D", "--FROM", "10.1.2.0")]
        [InlineData("A B", "--timeout", "500", "--source", "10.1.1.1")]
        public void LocateFindsTheTargetsThatTheOptionsSelect(string found, params string[] options)
        {
            Assert.Equal(0, Run(new[] { "locate" }.Concat(options).ToArray()));

            var database = new GuiTargetDatabase();
            database.BeginScan();
            Listed(0, core.GetTargetDescriptorByIndex).ForEach(database.Add);
            Assert.Equal(found, string.Join(" ", database.Targets.Select(t => t.Name.Substring(6, 1))));
            // The last value on index 1 is 4 in every case, even when fewer boards are found, so
            // it does not count only the boards that match.
            Assert.Equal(4, progress.Last(p => p.Index == 1).Value);
            Assert.NotNull(core.GetSettingInfo("--SOURCE"));
            Assert.Null(core.GetSettingInfo("--INTERFACE"));
        }

        [Fact]
        public void LocateRefusesBadTimeoutsAndAddresses()
        {
            Assert.Equal(0, Run("locate"));
            // The default timeout is reported as the text "1000".
            Assert.Equal("1000", core.GetSettingInfo("--TIMEOUT").Value);
            Assert.NotEqual(0, Run("locate", "--TIMEOUT", "abc"));
            Assert.NotNull(Error("--TIMEOUT"));
            Assert.NotEqual(0, Run("locate", "--FROM", "1.2.3"));
            Assert.NotNull(Error("--FROM"));
            // The --TIMEOUT error left by the previous run is gone once another command has run.
            Assert.Null(Error("--TIMEOUT"));
            // An octet of 256 is out of range, and "1.2.3" above has only three parts.
            Assert.NotEqual(0, Run("locate", "--SOURCE", "10.1.1.256"));
            Assert.NotNull(Error("--SOURCE"));
            // Run cleared the lists, so this checks only that the last, refused command raised no
            // progress.
            Assert.Empty(progress);
        }

        [Fact]
        public void IdentifyAndIfconfigFindTheTargetByMacAndInterface()
        {
            Assert.Equal(0, Run("identify", "00:11:22:33:44:03", "--source", "10.1.2.1"));
            Assert.NotEqual(0, Run("identify", "00:11:22:33:44:03", "--source", "10.1.1.1"));
            Assert.NotEqual(0, Run("identify", "00:11:22:33:44:99", "--source", "10.1.2.1"));
            Assert.NotNull(Error("ARGUMENT[0]"));

            Assert.Equal(0, Run("ifconfig", "00:11:22:33:44:02", "--ip", "10.1.1.21", "--subnet", "255.255.0.0", "--gateway", "10.1.1.254", "--source", "10.1.1.1"));
            // A range of one address re-reads Board B, so its changed interface settings can be
            // checked.
            Run("locate", "--FROM", "10.1.1.20", "--TO", "10.1.1.20");
            var target = new GuiTargetDescriptor(null, Listed(0, core.GetTargetDescriptorByIndex).Single());
            Assert.Equal("10.1.1.21 255.255.0.0 10.1.1.254 False", target.ConfiguredIPAddress + " " + target.SubnetMask + " " + target.Gateway + " " + target.UseDHCP);

            Assert.Equal(0, Run("ifconfig", "00:11:22:33:44:02", "--dhcp", "--source", "10.1.1.1"));
            Run("locate", "--FROM", "10.1.1.20", "--TO", "10.1.1.20");
            Assert.Equal(true, Listed(0, core.GetTargetDescriptorByIndex).Single().IPUseDHCP);
            Assert.NotEqual(0, Run("ifconfig", "00:11:22:33:44:02", "--ip", "10.1.1", "--source", "10.1.1.1"));
            Assert.NotNull(Error("--IP"));
            // The '#' line of targets.txt must still be in the file after the ifconfig runs.
            Assert.Contains("# two subnets", File.ReadAllText(Path.Combine(data, "targets.txt")));
        }
    }
}
