// Replacement for the maker's core (FctTool-cli.exe): the firmware database and the fw-* commands.
// A package is this replacement's own plain format: a .zip file whose Id is its file name, with an
// entry firmware.txt that holds "Title=..." and "Version=...", update images named sys.update or
// sys.update.<id>, and any other entries as files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Zalmerio.FctTool.Core
{
    public partial class ToolCore
    {
        private const string PackageInfoName = "firmware.txt";
        private const string UpdateImageName = "sys.update";

        private List<FirmwareDescriptor> firmwareDatabase;

        private string FirmwareFolder
        {
            get { return Path.Combine(DataFolder, "Firmware"); }
        }

        private string PackagePath(string id)
        {
            return Path.Combine(FirmwareFolder, id + ".zip");
        }

        /// <summary>
        /// A file in the folder that is no package is left out with a warning.
        /// </summary>
        private void LoadFirmwareDatabase()
        {
            firmwareDatabase = new List<FirmwareDescriptor>();
            if (!Directory.Exists(FirmwareFolder))
            {
                return;
            }
            foreach (string path in Directory.GetFiles(FirmwareFolder, "*.zip").OrderBy(p => p))
            {
                try
                {
                    firmwareDatabase.Add(ReadPackage(path, null));
                }
                catch (CommandException ex)
                {
                    RaiseMessage(MessageTriggerType.Warning, ex.Message);
                }
            }
        }

        private ZipArchive OpenPackage(string path, string setting)
        {
            try
            {
                ZipArchive package = ZipFile.OpenRead(path);
                if (package.GetEntry(PackageInfoName) != null)
                {
                    return package;
                }
                package.Dispose();
            }
            catch (InvalidDataException)
            {
            }
            throw new CommandException(setting, path + " is no firmware package");
        }

        private FirmwareDescriptor ReadPackage(string path, string setting)
        {
            using (ZipArchive package = OpenPackage(path, setting))
            {
                return ReadDescriptor(path, package);
            }
        }

        private static FirmwareDescriptor ReadDescriptor(string path, ZipArchive package)
        {
            FirmwareDescriptor descriptor = new FirmwareDescriptor { Id = Path.GetFileNameWithoutExtension(path) };
            using (StreamReader reader = new StreamReader(package.GetEntry(PackageInfoName).Open()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("Title="))
                    {
                        descriptor.Title = line.Substring("Title=".Length).Trim();
                    }
                    else if (line.StartsWith("Version="))
                    {
                        descriptor.Version = line.Substring("Version=".Length).Trim();
                    }
                }
            }
            return descriptor;
        }

        /// <summary>
        /// ARGUMENT[0] is an Id in the database or the path of a package file.
        /// </summary>
        private ZipArchive OpenFirmware(out string path)
        {
            string firmware = Argument(0, "Missing firmware");
            path = firmwareDatabase.Any(f => f.Id == firmware) ? PackagePath(firmware) : firmware;
            if (!File.Exists(path))
            {
                throw new CommandException(ArgumentName(0), "Unknown firmware " + firmware);
            }
            return OpenPackage(path, ArgumentName(0));
        }

        private static bool IsUpdateImage(ZipArchiveEntry entry)
        {
            return entry.FullName == UpdateImageName || entry.FullName.StartsWith(UpdateImageName + ".");
        }

        private static bool IsFile(ZipArchiveEntry entry)
        {
            return entry.FullName != PackageInfoName && !IsUpdateImage(entry) && !entry.FullName.EndsWith("/");
        }

        private static string Describe(FirmwareDescriptor descriptor)
        {
            return string.Format("{0}: {1}, version {2}", descriptor.Id, descriptor.Title, descriptor.Version);
        }

        private static List<MiniAntTargetDescriptor> ListEntries(ZipArchive package, Func<ZipArchiveEntry, bool> which, string prefix)
        {
            return package.Entries.Where(which)
                .Select(e => new MiniAntTargetDescriptor { Name = prefix + e.FullName, Title = e.Length + " bytes" })
                .ToList();
        }

        private void FirmwareList()
        {
            firmwareList = new List<FirmwareDescriptor>(firmwareDatabase);
            SendList(firmwareList, 0, Describe);
        }

        private void FirmwareImport()
        {
            string path = Argument(0, "Missing file");
            if (!File.Exists(path))
            {
                throw new CommandException(ArgumentName(0), "File not found: " + path);
            }
            FirmwareDescriptor descriptor = ReadPackage(path, ArgumentName(0));
            Directory.CreateDirectory(FirmwareFolder);
            File.Copy(path, PackagePath(descriptor.Id), true);
            firmwareDatabase.RemoveAll(f => f.Id == descriptor.Id);
            firmwareDatabase.Add(descriptor);
            RaiseMessage(MessageTriggerType.Message, "Imported " + Describe(descriptor));
        }

        private void FirmwareDelete()
        {
            string id = Argument(0, "Missing firmware");
            if (firmwareDatabase.RemoveAll(f => f.Id == id) == 0)
            {
                throw new CommandException(ArgumentName(0), "Unknown firmware " + id);
            }
            File.Delete(PackagePath(id));
            RaiseMessage(MessageTriggerType.Message, "Deleted " + id);
        }

        private void FirmwareRefresh()
        {
            LoadFirmwareDatabase();
            RaiseMessage(MessageTriggerType.Message, firmwareDatabase.Count + " firmware packages in " + FirmwareFolder);
        }

        private void FirmwareInfo()
        {
            string path;
            using (ZipArchive package = OpenFirmware(out path))
            {
                FirmwareDescriptor descriptor = ReadDescriptor(path, package);
                RaiseMessage(MessageTriggerType.Message, "Id: " + descriptor.Id);
                RaiseMessage(MessageTriggerType.Message, "Title: " + descriptor.Title);
                RaiseMessage(MessageTriggerType.Message, "Version: " + descriptor.Version);
                foreach (ZipArchiveEntry entry in package.Entries)
                {
                    RaiseMessage(MessageTriggerType.Message, string.Format("  {0} ({1} bytes)", entry.FullName, entry.Length));
                }
            }
        }

        /// <summary>
        /// "fw-getfile &lt;fw&gt; ?" lists the files as getfile.&lt;name&gt; on progress index 0;
        /// "fw-getfile &lt;fw&gt; &lt;file&gt; &lt;folder&gt;" writes that file into the folder.
        /// </summary>
        private void FirmwareGetFile()
        {
            string path;
            using (ZipArchive package = OpenFirmware(out path))
            {
                string file = Argument(1, "Missing file");
                if (file == "?")
                {
                    miniAntTargetList = ListEntries(package, IsFile, "getfile.");
                    SendList(miniAntTargetList, 0, t => t.Name + " (" + t.Title + ")");
                    return;
                }
                ZipArchiveEntry entry = package.Entries.FirstOrDefault(e => e.FullName == file && IsFile(e));
                if (entry == null)
                {
                    throw new CommandException(ArgumentName(1), "Unknown file " + file);
                }
                string folder = Argument(2, "Missing folder");
                if (!Directory.Exists(folder))
                {
                    throw new CommandException(ArgumentName(2), "Folder not found: " + folder);
                }
                string target = Path.Combine(folder, Path.GetFileName(entry.FullName));
                entry.ExtractToFile(target, true);
                RaiseMessage(MessageTriggerType.Message, "Written " + target);
            }
        }

        /// <summary>
        /// "fw-update &lt;fw&gt; &lt;target&gt; ?" lists the update images on progress index 2;
        /// otherwise sys.update.&lt;id&gt;, or sys.update without an id, is sent to the target in
        /// blocks of 4096 bytes on progress index 0.
        /// </summary>
        private void FirmwareUpdate()
        {
            string path;
            using (ZipArchive package = OpenFirmware(out path))
            {
                TargetDescriptor target = FindTarget(Argument(1, "Missing target"));
                string id = settings[ArgumentName(2)].Value as string;
                if (id == "?")
                {
                    miniAntTargetList = ListEntries(package, IsUpdateImage, "");
                    SendList(miniAntTargetList, 2, t => t.Name + " (" + t.Title + ")");
                    return;
                }
                string imageName = string.IsNullOrEmpty(id) ? UpdateImageName : UpdateImageName + "." + id;
                ZipArchiveEntry image = package.GetEntry(imageName);
                if (image == null)
                {
                    throw new CommandException(ArgumentName(2), "No update image " + imageName + " in " + path);
                }
                SendImage(target, image);
                RaiseMessage(MessageTriggerType.Message, "Target " + target.Address + ((bool)settings["--NORESTART"].Value ? " does not restart (--norestart)" : " restarts"));
            }
        }
    }
}
