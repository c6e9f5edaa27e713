// Replacement for the maker's core (FctTool-cli.exe): stand-in targets instead of a network. The
// targets are the lines of targets.txt in the data folder; what a target is sent is kept in
// received/<address>/. The fields of a line, separated by ';': Name; Address; MacAddress;
// LocalAddress; SerialNumber; HWRevision; Switch; IPAddress; IPSubnetMask; IPGateway; IPUseDHCP
// (true, false or empty); BootRunning; Error. Empty lines and lines starting with # are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Zalmerio.FctTool.Core
{
    public partial class ToolCore
    {
        private const int BlockSize = 4096;

        private string TargetsFile
        {
            get { return Path.Combine(DataFolder, "targets.txt"); }
        }

        private static bool IsTargetLine(string line)
        {
            string text = line.Trim();
            return text.Length > 0 && !text.StartsWith("#");
        }

        private static TargetDescriptor ParseTarget(string line)
        {
            string[] fields = line.Split(';').Select(f => f.Trim()).ToArray();
            Func<int, string> field = i => i < fields.Length ? fields[i] : "";
            return new TargetDescriptor
            {
                Name = field(0),
                Address = field(1),
                MacAddress = field(2),
                LocalAddress = field(3),
                SerialNumber = int.Parse(field(4), CultureInfo.InvariantCulture),
                HWRevision = int.Parse(field(5), CultureInfo.InvariantCulture),
                Switch = int.Parse(field(6), CultureInfo.InvariantCulture),
                IPAddress = field(7),
                IPSubnetMask = field(8),
                IPGateway = field(9),
                IPUseDHCP = field(10).Length == 0 ? (bool?)null : bool.Parse(field(10)),
                BootRunning = bool.Parse(field(11)),
                Error = field(12),
            };
        }

        private static string FormatTarget(TargetDescriptor t)
        {
            return string.Join(";", t.Name, t.Address, t.MacAddress, t.LocalAddress, t.SerialNumber, t.HWRevision, t.Switch,
                t.IPAddress, t.IPSubnetMask, t.IPGateway, t.IPUseDHCP.HasValue ? t.IPUseDHCP.ToString().ToLowerInvariant() : "",
                t.BootRunning.ToString().ToLowerInvariant(), t.Error);
        }

        private List<TargetDescriptor> ReadTargets()
        {
            if (!File.Exists(TargetsFile))
            {
                return new List<TargetDescriptor>();
            }
            return File.ReadAllLines(TargetsFile).Where(IsTargetLine).Select(ParseTarget).ToList();
        }

        private TargetDescriptor FindTarget(string address)
        {
            TargetDescriptor target = ReadTargets().FirstOrDefault(t => t.Address == address);
            if (target == null)
            {
                throw new CommandException(ArgumentName(1), "Unknown target " + address);
            }
            return target;
        }

        /// <summary>
        /// Four dot-separated bytes, else null.
        /// </summary>
        private static byte[] ParseIPv4(string text)
        {
            string[] parts = text.Split('.');
            byte[] address = new byte[4];
            if (parts.Length != 4)
            {
                return null;
            }
            for (int i = 0; i < 4; i++)
            {
                if (!byte.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out address[i]))
                {
                    return null;
                }
            }
            return address;
        }

        private static uint ToNumber(byte[] address)
        {
            return ((uint)address[0] << 24) | ((uint)address[1] << 16) | ((uint)address[2] << 8) | address[3];
        }

        /// <summary>
        /// The option's IPv4 address, or null when it is not given.
        /// </summary>
        private byte[] AddressOption(string name)
        {
            string text = settings[name].Value as string;
            if (text == null)
            {
                return null;
            }
            byte[] address = ParseIPv4(text);
            if (address == null)
            {
                throw new CommandException(name, "Not an IPv4 address: " + text);
            }
            return address;
        }

        /// <summary>
        /// The stand-in target keeps the image in received/&lt;address&gt;/.
        /// </summary>
        private void SendImage(TargetDescriptor target, ZipArchiveEntry image)
        {
            byte[] data;
            using (Stream input = image.Open())
            using (MemoryStream buffer = new MemoryStream())
            {
                input.CopyTo(buffer);
                data = buffer.ToArray();
            }
            string folder = Path.Combine(DataFolder, "received", target.Address);
            Directory.CreateDirectory(folder);
            RaiseMessage(MessageTriggerType.Message, "Sending " + image.FullName + " to " + target.Address);
            RaiseProgress(0, ProgressTriggerType.Init, data.Length);
            using (FileStream output = File.Create(Path.Combine(folder, image.FullName)))
            {
                for (int sent = 0; sent < data.Length; )
                {
                    int count = Math.Min(BlockSize, data.Length - sent);
                    output.Write(data, sent, count);
                    sent += count;
                    RaiseProgress(0, ProgressTriggerType.Change, sent);
                }
            }
            RaiseProgress(0, ProgressTriggerType.End, data.Length);
        }

        /// <summary>
        /// Progress index 0 lists the targets found, index 1 counts the targets probed.
        /// </summary>
        private void Locate()
        {
            string timeout = settings["--TIMEOUT"].Value as string;
            int milliseconds;
            if (!int.TryParse(timeout, NumberStyles.None, CultureInfo.InvariantCulture, out milliseconds) || milliseconds <= 0)
            {
                throw new CommandException("--TIMEOUT", "Not a positive number of milliseconds: " + timeout);
            }
            string broadcastText = settings["--BROADCAST"].Value as string;
            byte[] broadcast = broadcastText == "*" ? null : AddressOption("--BROADCAST");
            byte[] from = AddressOption("--FROM");
            byte[] to = AddressOption("--TO");
            AddressOption("--SOURCE");
            string source = settings["--SOURCE"].Value as string;
            List<TargetDescriptor> probed = ReadTargets();

            targetList = new List<TargetDescriptor>();
            RaiseProgress(0, ProgressTriggerType.Init, 0);
            RaiseProgress(1, ProgressTriggerType.Init, probed.Count);
            for (int i = 0; i < probed.Count; i++)
            {
                RaiseProgress(1, ProgressTriggerType.Change, i + 1);
                byte[] address = ParseIPv4(probed[i].Address);
                bool found = address != null
                    && (broadcast == null || Enumerable.Range(0, 4).All(b => broadcast[b] == 255 || broadcast[b] == address[b]))
                    && (from == null || ToNumber(address) >= ToNumber(from))
                    && (to == null || ToNumber(address) <= ToNumber(to))
                    && (source == null || probed[i].LocalAddress == source);
                if (found)
                {
                    targetList.Add(probed[i]);
                    RaiseMessage(MessageTriggerType.Message, FormatTarget(probed[i]));
                    RaiseProgress(0, ProgressTriggerType.Change, targetList.Count - 1);
                }
            }
            RaiseProgress(0, ProgressTriggerType.End, targetList.Count);
        }

        /// <summary>
        /// The target with the MAC address of ARGUMENT[0], found through the interface of --SOURCE
        /// when that is given.
        /// </summary>
        private bool IsAddressedTarget(TargetDescriptor target)
        {
            string source = settings["--SOURCE"].Value as string;
            return string.Equals(target.MacAddress, Argument(0, "Missing MAC address"), StringComparison.OrdinalIgnoreCase)
                && (source == null || target.LocalAddress == source);
        }

        private void Identify()
        {
            AddressOption("--SOURCE");
            TargetDescriptor target = ReadTargets().FirstOrDefault(IsAddressedTarget);
            if (target == null)
            {
                throw new CommandException(ArgumentName(0), "No target with MAC address " + Argument(0, "Missing MAC address"));
            }
            RaiseMessage(MessageTriggerType.Message, "Target " + target.Name + " (" + target.MacAddress + ") is identifying itself");
        }

        /// <summary>
        /// Rewrites the target's line: DHCP with --dhcp, else a fixed address with the values given.
        /// </summary>
        private void IfConfig()
        {
            foreach (string option in new[] { "--IP", "--SUBNET", "--GATEWAY", "--SOURCE" })
            {
                AddressOption(option);
            }
            string[] lines = File.Exists(TargetsFile) ? File.ReadAllLines(TargetsFile) : new string[0];
            int index = Array.FindIndex(lines, l => IsTargetLine(l) && IsAddressedTarget(ParseTarget(l)));
            if (index < 0)
            {
                throw new CommandException(ArgumentName(0), "No target with MAC address " + Argument(0, "Missing MAC address"));
            }
            TargetDescriptor target = ParseTarget(lines[index]);
            target.IPUseDHCP = (bool)settings["--DHCP"].Value;
            if (target.IPUseDHCP == false)
            {
                target.IPAddress = settings["--IP"].Value as string ?? target.IPAddress;
                target.IPSubnetMask = settings["--SUBNET"].Value as string ?? target.IPSubnetMask;
                target.IPGateway = settings["--GATEWAY"].Value as string ?? target.IPGateway;
            }
            lines[index] = FormatTarget(target);
            File.WriteAllLines(TargetsFile, lines);
            RaiseMessage(MessageTriggerType.Message, "Target " + target.Name + " configured: " + FormatTarget(target));
        }
    }
}
