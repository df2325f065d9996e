/*
 * Queue entry that pairs a task's operations with the callback object reporting its progress and
 * final state. CompareTo orders entries only by Priority, so entries with equal priority compare
 * as 0 and the queue decides their order.
 */
using System;
using System.Collections.Generic;
using ModuleConfigurator.Interfaces.Communicators;

namespace ModuleConfigurator.Communicators.CommunicatorBase
{
  public class CommunicatorQueueTask : IComparable<CommunicatorQueueTask>
  {
    public CommunicatorQueueTask(IEnumerable<CommunicatorQueueTaskOperationData> packets, CommunicatorRequestCallback callback, ECommunicatorRequestPriority priority)
    {
      Operations = packets;
      StateInfo = callback;
      Priority = priority;
    }

    public ECommunicatorRequestPriority Priority { get; }

    public IEnumerable<CommunicatorQueueTaskOperationData> Operations { get; }

    public CommunicatorRequestCallback StateInfo { get; }

    public int CompareTo(CommunicatorQueueTask other)
    {
      return Priority.CompareTo(other.Priority);
    }
  }
}
