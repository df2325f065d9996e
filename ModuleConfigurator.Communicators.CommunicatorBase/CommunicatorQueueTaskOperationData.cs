/*
 * Holds one device request, the completion entries of the registers it covers, and the group start
 * address passed with the read bytes to each register's CopyToContent.
 */
using System.Collections.Generic;

namespace ModuleConfigurator.Communicators.CommunicatorBase
{
    public class CommunicatorQueueTaskOperationData
    {
        public CommunicatorQueueTaskOperationData(ICommunicatorRequest request, IEnumerable<RegisterCompletedActionsInfo> registers, int dataAddress)
        {
            RegisterCompletedActionsInfos = registers;
            Request = request;
            DataAddress = dataAddress;
        }

        public int DataAddress { get; }

        public ICommunicatorRequest Request { get; }
        public IEnumerable<RegisterCompletedActionsInfo> RegisterCompletedActionsInfos { get; }
    }
}
