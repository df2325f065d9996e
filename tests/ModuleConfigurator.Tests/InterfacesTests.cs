/*
 * Checks that ObservableDictionary raises CollectionChanged once for each real change, and that
 * each event carries the key and value pair as its changed item.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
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
            // Removing an absent key returns false and raises no event, which the count of two
            // events below confirms.
            Assert.False(dictionary.Remove("missing"));
            Assert.True(dictionary.Remove("a"));

            Assert.Equal(2, events.Count);
            Assert.Equal(NotifyCollectionChangedAction.Add, events[0].Action);
            // The item is a KeyValuePair of the key and the DictValue wrapper that was added, not
            // the bare int.
            Assert.Equal(new KeyValuePair<string, DictValue<int>>("a", value), events[0].NewItems[0]);
            Assert.Equal(NotifyCollectionChangedAction.Remove, events[1].Action);
            Assert.Equal(new KeyValuePair<string, DictValue<int>>("a", value), events[1].OldItems[0]);
        }
    }
}
