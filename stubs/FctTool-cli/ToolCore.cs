// Replacement for the maker's core (FctTool-cli.exe), which cannot be had: the command plumbing
// (settings, events, lists). The commands are in FirmwareCommands.cs and TargetCommands.cs.
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalmerio.FctTool.Core
{
    public partial class ToolCore
    {
        private static readonly CommandDefinition[] commandDefinitions =
        {
            new CommandDefinition("fw-list", CommandType.FWList, 0, core => core.FirmwareList()),
            new CommandDefinition("fw-import", CommandType.FWImport, 1, core => core.FirmwareImport()),
            new CommandDefinition("fw-delete", CommandType.FWDelete, 1, core => core.FirmwareDelete()),
            new CommandDefinition("fw-refresh", CommandType.FWRefresh, 0, core => core.FirmwareRefresh()),
            new CommandDefinition("fw-info", CommandType.FWGetInfo, 1, core => core.FirmwareInfo()),
            new CommandDefinition("fw-getfile", CommandType.FWGetFile, 3, core => core.FirmwareGetFile()),
            new CommandDefinition("fw-update", CommandType.FWUpdate, 3, core => core.FirmwareUpdate()) { Flags = { "--NORESTART" } },
            new CommandDefinition("locate", CommandType.Locate, 0, core => core.Locate())
            {
                Options = { { "--BROADCAST", null }, { "--FROM", null }, { "--TO", null }, { "--TIMEOUT", "1000" }, { "--SOURCE", null } }
            },
            new CommandDefinition("identify", CommandType.Identify, 1, core => core.Identify()) { Options = { { "--SOURCE", null } } },
            new CommandDefinition("ifconfig", CommandType.IfConfig, 1, core => core.IfConfig())
            {
                Flags = { "--DHCP" },
                Options = { { "--IP", null }, { "--SUBNET", null }, { "--GATEWAY", null }, { "--SOURCE", null } }
            },
        };

        private Dictionary<string, SettingInfo> settings = new Dictionary<string, SettingInfo>();
        private CommandType currentCommand = CommandType.None;
        private List<FirmwareDescriptor> firmwareList = new List<FirmwareDescriptor>();
        private List<TargetDescriptor> targetList = new List<TargetDescriptor>();
        private List<MiniAntTargetDescriptor> miniAntTargetList = new List<MiniAntTargetDescriptor>();

        /// <summary>
        /// The firmware database is read from its folder here and then kept in memory.
        /// </summary>
        public ToolCore()
        {
            DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FctTool");
            LoadFirmwareDatabase();
        }

        public event EventHandler<CommandTriggerEventArgs> CommandTriggerEvent;
        public event EventHandler<MessageTriggerEventArgs> MessageTriggerEvent;
        public event EventHandler<ProgressTriggerEventArgs> ProgressTriggerEvent;

        private string DataFolder { get; set; }

        /// <summary>
        /// Runs one command: args[0] names it, the rest become its settings. Returns 0 on success;
        /// on any failure an Error message and an Error command event are sent and 1 is returned.
        /// </summary>
        public int Run(params string[] args)
        {
            currentCommand = CommandType.None;
            settings = new Dictionary<string, SettingInfo>();
            try
            {
                CommandDefinition definition = Parse(args);
                RaiseCommand(CommandTriggerType.Begin);
                definition.Work(this);
                RaiseCommand(CommandTriggerType.End);
                return 0;
            }
            catch (Exception ex)
            {
                CommandException commandException = ex as CommandException;
                if (commandException != null && commandException.Setting != null)
                {
                    settings[commandException.Setting].Error = ex.Message;
                }
                RaiseMessage(MessageTriggerType.Error, ex.Message);
                RaiseCommand(CommandTriggerType.Error);
                return 1;
            }
        }

        /// <summary>
        /// Null for a name that the last command does not know.
        /// </summary>
        public SettingInfo GetSettingInfo(string name)
        {
            SettingInfo info;
            return settings.TryGetValue(name, out info) ? info : null;
        }

        public FirmwareDescriptor GetFirmwareDescriptorByIndex(int index)
        {
            return ItemAt(firmwareList, index);
        }

        public TargetDescriptor GetTargetDescriptorByIndex(int index)
        {
            return ItemAt(targetList, index);
        }

        public MiniAntTargetDescriptor GetMiniAntTargetDescriptorByIndex(int index)
        {
            return ItemAt(miniAntTargetList, index);
        }

        private static T ItemAt<T>(List<T> list, int index) where T : class
        {
            return index >= 0 && index < list.Count ? list[index] : null;
        }

        /// <summary>
        /// Every setting that the command knows is present afterwards: positional arguments as
        /// "ARGUMENT[n]", options by their upper-case name, flags as bool.
        /// </summary>
        private CommandDefinition Parse(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                throw new CommandException(null, "No command given");
            }
            CommandDefinition definition = Array.Find(commandDefinitions, d => d.Name == args[0]);
            if (definition == null)
            {
                throw new CommandException(null, "Unknown command " + args[0]);
            }
            currentCommand = definition.Type;

            for (int i = 0; i < definition.Arguments; i++)
            {
                settings[ArgumentName(i)] = new SettingInfo(null);
            }
            foreach (string flag in definition.Flags)
            {
                settings[flag] = new SettingInfo(false);
            }
            foreach (KeyValuePair<string, string> option in definition.Options)
            {
                settings[option.Key] = new SettingInfo(option.Value);
            }

            int position = 0;
            for (int i = 1; i < args.Length; i++)
            {
                string name = args[i].ToUpperInvariant();
                if (definition.Flags.Contains(name))
                {
                    settings[name].Value = true;
                }
                else if (definition.Options.ContainsKey(name))
                {
                    if (i + 1 == args.Length)
                    {
                        throw new CommandException(name, "Missing value of " + name);
                    }
                    settings[name].Value = args[++i];
                }
                else if (args[i].StartsWith("--"))
                {
                    throw new CommandException(null, "Unknown option " + args[i]);
                }
                else if (position < definition.Arguments)
                {
                    settings[ArgumentName(position++)].Value = args[i];
                }
                else
                {
                    throw new CommandException(null, "Too many arguments: " + args[i]);
                }
            }
            return definition;
        }

        private static string ArgumentName(int index)
        {
            return "ARGUMENT[" + index + "]";
        }

        /// <summary>
        /// The positional argument, which must not be blank.
        /// </summary>
        private string Argument(int index, string missing)
        {
            string value = settings[ArgumentName(index)].Value as string;
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new CommandException(ArgumentName(index), missing);
            }
            return value;
        }

        /// <summary>
        /// Sends the list on the progress index: Init, a Change per item with its index, End.
        /// Each item is also given as a message line.
        /// </summary>
        private void SendList<T>(List<T> list, int index, Func<T, string> describe)
        {
            RaiseProgress(index, ProgressTriggerType.Init, list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                RaiseMessage(MessageTriggerType.Message, describe(list[i]));
                RaiseProgress(index, ProgressTriggerType.Change, i);
            }
            RaiseProgress(index, ProgressTriggerType.End, list.Count);
        }

        private void RaiseCommand(CommandTriggerType eventType)
        {
            CommandTriggerEvent?.Invoke(this, new CommandTriggerEventArgs(currentCommand, eventType));
        }

        private void RaiseMessage(MessageTriggerType eventType, string message)
        {
            MessageTriggerEvent?.Invoke(this, new MessageTriggerEventArgs(eventType, message));
        }

        private void RaiseProgress(int index, ProgressTriggerType eventType, int value)
        {
            ProgressTriggerEvent?.Invoke(this, new ProgressTriggerEventArgs(currentCommand, eventType, index, value));
        }

        private class CommandDefinition
        {
            public CommandDefinition(string name, CommandType type, int arguments, Action<ToolCore> work)
            {
                Name = name;
                Type = type;
                Arguments = arguments;
                Work = work;
                Flags = new List<string>();
                Options = new Dictionary<string, string>();
            }

            public string Name { get; private set; }
            public CommandType Type { get; private set; }
            /// <summary>
            /// How many positional arguments the command takes at most.
            /// </summary>
            public int Arguments { get; private set; }
            public Action<ToolCore> Work { get; private set; }
            public List<string> Flags { get; private set; }
            /// <summary>
            /// Options that take a value, with their defaults.
            /// </summary>
            public Dictionary<string, string> Options { get; private set; }
        }

        /// <summary>
        /// A refused command; Setting names the setting at fault, if any.
        /// </summary>
        private class CommandException : Exception
        {
            public CommandException(string setting, string message) : base(message)
            {
                Setting = setting;
            }

            public string Setting { get; private set; }
        }
    }
}
