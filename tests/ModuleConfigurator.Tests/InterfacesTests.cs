using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ModuleConfigurator.Communicators.CommunicatorBase;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Plugins;
using Xunit;

namespace ModuleConfigurator.Tests
{
    public class InterfacesTests
    {
        [Fact]
        public void ObservableDictionaryRaisesAddAndRemoveWithTheItem()
        {
            var dictionary = new ObservableDictionary<string, int>();
            var events = new List<NotifyCollectionChangedEventArgs>();
            dictionary.CollectionChanged += (s, e) => events.Add(e);

            var value = new DictValue<int> { Value = 5 };
            dictionary.Add("a", value);
            Assert.False(dictionary.Remove("missing"));
            Assert.True(dictionary.Remove("a"));

            Assert.Equal(2, events.Count);
            Assert.Equal(NotifyCollectionChangedAction.Add, events[0].Action);
            Assert.Equal(new KeyValuePair<string, DictValue<int>>("a", value), events[0].NewItems[0]);
            Assert.Equal(NotifyCollectionChangedAction.Remove, events[1].Action);
            Assert.Equal(new KeyValuePair<string, DictValue<int>>("a", value), events[1].OldItems[0]);
        }

        [Fact]
        public void RequestQueueServesHigherPrioritiesFirstAndKeepsOrderWithinOne()
        {
            var queue = new SynchPriorityQueue<CommunicatorQueueTask>();
            var order = new[]
            {
                ECommunicatorRequestPriority.Low, ECommunicatorRequestPriority.Normal, ECommunicatorRequestPriority.High,
                ECommunicatorRequestPriority.System, ECommunicatorRequestPriority.VeryHigh, ECommunicatorRequestPriority.Normal
            };
            var tasks = order.Select(p => new CommunicatorQueueTask(new CommunicatorQueueTaskOperationData[0],
                new CommunicatorRequestCallback(ECommunicatorRequestType.OnRead), p)).ToList();
            tasks.ForEach(queue.Enqueue);

            var served = new List<CommunicatorQueueTask>();
            while (queue.Count > 0)
                served.Add(queue.Dequeue());

            Assert.Equal(new[] { tasks[3], tasks[4], tasks[2], tasks[1], tasks[5], tasks[0] }, served);
        }
    }
}
