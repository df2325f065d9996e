/*
 * Pairs the packets built for one read or write call with the callback object that reports its
 * state and with its priority. CompareTo orders tasks by the numeric order of the priority enum;
 * which end is served first is decided by the priority queue that holds them.
 */
using System;
using System.Collections.Generic;
using ModuleConfigurator.Interfaces.Communicators;

namespace ModuleConfigurator.Communicators.CommunicatorBase
{
    /// <summary>
    ///     Задание для выполнения в очереди
    /// </summary>
    public class CommunicatorQueueTask : IComparable<CommunicatorQueueTask>
    {
        public CommunicatorQueueTask(IEnumerable<CommunicatorQueueTaskOperationData> packets,
            CommunicatorRequestCallback callback, ECommunicatorRequestPriority priority)
        {
            Operations = packets;
            StateInfo = callback;
            Priority = priority;
        }

        public ECommunicatorRequestPriority Priority { get; }

        public IEnumerable<CommunicatorQueueTaskOperationData> Operations { get; }
        public CommunicatorRequestCallback StateInfo { get; }

        /// <summary>
        ///     Сравнение заданий по приоритету их выполнения
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(CommunicatorQueueTask other)
        {
            return Priority.CompareTo(other.Priority);
        }
    }
}
