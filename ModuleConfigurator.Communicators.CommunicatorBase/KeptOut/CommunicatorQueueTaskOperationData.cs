/*
 * One transfer of a queued task: the request to send, the trackers of the registers it covers, and
 * the group start address used when copying read bytes.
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
