/*
 * Converts a core message type and its text into a fixed GUI message. The three known types map to
 * the matching level. Any other type is shown as an error.
 */
using System;

namespace Zalmerio.FctTool.Gui
{
    public class TextMessage
    {
        public TextMessage(Core.MessageTriggerType type, String text)
        {
            switch (type)
            {
                case Core.MessageTriggerType.Message:
                    this.Level = TextMessageLevel.Message;
                    break;
                case Core.MessageTriggerType.Warning:
                    this.Level = TextMessageLevel.Warning;
                    break;
                case Core.MessageTriggerType.Error:
                    this.Level = TextMessageLevel.Error;
                    break;
                // Unknown types are raised to Error so they are not shown at a lower level.
                default:
                    this.Level = TextMessageLevel.Error;
                    break;
            };
            this.Text = text;
        }

        public TextMessageLevel Level { get; private set; }
        public String Text { get; private set; }
    }
}
