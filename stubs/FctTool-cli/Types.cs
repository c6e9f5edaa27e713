// Replacement for the maker's core (FctTool-cli.exe), which cannot be had: the types that the GUI
// reads, with only the members that it uses.
using System;

namespace Zalmerio.FctTool.Core
{
    public enum CommandType
    {
        None,
        Locate,
        FWList,
        FWGetFile,
        FWUpdate,
        FWGetInfo,
        Identify,
        IfConfig,
        FWImport,
        FWDelete,
        FWRefresh,
    }

    public enum CommandTriggerType
    {
        Begin,
        Pause,
        Resume,
        End,
        Aborted,
        Error,
    }

    public enum ProgressTriggerType
    {
        Init,
        Change,
        End,
        Aborted,
    }

    public enum MessageTriggerType
    {
        Message,
        Warning,
        Error,
    }

    public class CommandTriggerEventArgs : EventArgs
    {
        public CommandTriggerEventArgs(CommandType command, CommandTriggerType eventType)
        {
            Command = command;
            EventType = eventType;
        }

        public CommandType Command { get; private set; }
        public CommandTriggerType EventType { get; private set; }
    }

    public class MessageTriggerEventArgs : EventArgs
    {
        public MessageTriggerEventArgs(MessageTriggerType eventType, string message)
        {
            EventType = eventType;
            Message = message;
        }

        public MessageTriggerType EventType { get; private set; }
        public string Message { get; private set; }
    }

    public class ProgressTriggerEventArgs : EventArgs
    {
        public ProgressTriggerEventArgs(CommandType command, ProgressTriggerType eventType, int index, int value)
        {
            Command = command;
            EventType = eventType;
            Index = index;
            Value = value;
        }

        public CommandType Command { get; private set; }
        public ProgressTriggerType EventType { get; private set; }
        /// <summary>
        /// Which list or transfer of the command the event belongs to.
        /// </summary>
        public int Index { get; private set; }
        public int Value { get; private set; }
    }

    public class FirmwareDescriptor
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
    }

    public class MiniAntTargetDescriptor
    {
        public string Name { get; set; }
        public string Title { get; set; }
    }

    public class TargetDescriptor
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string MacAddress { get; set; }
        public string LocalAddress { get; set; }
        public int SerialNumber { get; set; }
        public int HWRevision { get; set; }
        public int Switch { get; set; }
        public string IPAddress { get; set; }
        public string IPSubnetMask { get; set; }
        public string IPGateway { get; set; }
        public bool? IPUseDHCP { get; set; }
        public bool BootRunning { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// A setting of the last command: an argument or an option, with the reason it was refused.
    /// </summary>
    public class SettingInfo
    {
        public SettingInfo(object value)
        {
            Value = value;
        }

        public object Value { get; internal set; }
        public string Error { get; internal set; }
    }
}
