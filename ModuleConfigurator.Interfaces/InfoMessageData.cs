/*
 * Holds a user-facing message with its type and a display time in milliseconds. The time comes
 * from the delay kind given to the constructor.
 */
using System;

namespace ModuleConfigurator.Interfaces
{
    public class InfoMessageData
    {
        public InfoMessageData(String message, EInfoMessageType messageType = EInfoMessageType.Error, EDelayType delayType = EDelayType.Short)
        {
            Message = message;
            MessageType = messageType;
            // Short gives 3000, Medium 5000 and Long 7000. Any other value falls back to 3000, as
            // Short does.
            switch (delayType)
            {
                case EDelayType.Short:
                    DelayTimeMs = 3000;
                    break;
                case EDelayType.Medium:
                    DelayTimeMs = 5000;
                    break;
                case EDelayType.Long:
                    DelayTimeMs = 7000;
                    break;
                default:
                    DelayTimeMs = 3000;
                    break;
            }
        }
        public String Message { get; }
        public UInt16 DelayTimeMs { get; }
        public EInfoMessageType MessageType { get; }
    }
}
