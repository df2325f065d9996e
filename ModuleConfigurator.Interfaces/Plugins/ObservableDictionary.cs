/*
 * Wraps a Dictionary whose values are DictValue<TValue> and raises collection and property change
 * notifications around its mutations. Each mutating member calls the inner dictionary first and
 * notifies only after that call returns. A call that throws, a removal that finds nothing, or a
 * Clear on an empty dictionary raises no events. After each change it raises CollectionChanged,
 * then PropertyChanged for "Keys", then PropertyChanged for "Values". Reading members forward
 * straight to the inner dictionary and raise nothing. No member takes a lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ModuleConfigurator.Interfaces.Plugins
{
    /// <summary>
    /// Implements a dictionary with the <see cref="INotifyCollectionChanged"/> interface.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, DictValue<TValue>>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Backing store. Keys and Values return its own key and value collections, which are views
        /// of the current contents.
        /// </summary>
        private readonly IDictionary<TKey, DictValue<TValue>> dictionary = new Dictionary<TKey, DictValue<TValue>>();

        #endregion

        #region Public Events

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods from IEnumerable<KeyValuePair<TKey, DictValue<TValue>>>

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, DictValue<TValue>>> GetEnumerator()
        {
            // Enumerates the inner dictionary directly, so changing this dictionary during
            // enumeration throws, just as with Dictionary.
            return dictionary.GetEnumerator();
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        #region Methods from ICollection<KeyValuePair<TKey, DictValue<TValue>>>

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public void Add(KeyValuePair<TKey, DictValue<TValue>> item)
        {
            // The inner dictionary's pair Add throws on a duplicate key, so neither event fires
            // for a rejected pair.
            dictionary.Add(item);

            // The Add event carries the added pair, without an index.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            // These property names match the Keys and Values members, so bindings to those members
            // refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Keys"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Values"));
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public void Clear()
        {
            // The count is read before clearing so that clearing an already empty dictionary
            // raises nothing.
            int countKeys = dictionary.Keys.Count;
            dictionary.Clear();

            if (countKeys != 0)
            {
                // Reset is used because the removed items are not listed. Listeners must reread
                // the whole collection.
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Keys"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Values"));
            }
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public bool Contains(KeyValuePair<TKey, DictValue<TValue>> item)
        {
            // Matches both the key and the value, comparing values with the default equality of
            // DictValue<TValue>.
            return dictionary.Contains(item);
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, DictValue<TValue>>[] array, int arrayIndex)
        {
            dictionary.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public bool Remove(KeyValuePair<TKey, DictValue<TValue>> item)
        {
            // Removes only when the key is present with an equal value. A key holding a different
            // value stays, the method returns false, and no events fire.
            bool result = dictionary.Remove(item);
            if (result)
            {
                // The Remove event carries the removed pair, without an index.
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Keys"));
                    PropertyChanged(this, new PropertyChangedEventArgs("Values"));
                }

                return true;

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public int Count => dictionary.Count;

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public bool IsReadOnly => dictionary.IsReadOnly;

        #endregion

        #region Methods from IDictionary<TKey, DictValue<TValue>>

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public void Add(TKey key, DictValue<TValue> value)
        {
            // A duplicate key throws ArgumentException here, before any event fires.
            dictionary.Add(key, value);

            // The event item is a new pair built from the key and the value, equal to the pair
            // that enumeration yields.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, DictValue<TValue>>(key, value)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Keys"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Values"));
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public bool Remove(TKey key)
        {
            // The value is fetched before removal so that the Remove event can report the whole
            // pair. A missing key makes this false, and no events fire.
            bool result = dictionary.TryGetValue(key, out var value) && dictionary.Remove(key);

            if (result)
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, DictValue<TValue>>(key, value)));

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Keys"));
                    PropertyChanged(this, new PropertyChangedEventArgs("Values"));
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public bool TryGetValue(TKey key, out DictValue<TValue> value)
        {
            return dictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public DictValue<TValue> this[TKey key]
        {
            // Throws KeyNotFoundException for a missing key, as Dictionary does.
            get => dictionary[key];
            set
            {
                // Adds or replaces the entry. Either way the setter raises Reset rather than Add
                // or Replace, even when the new value equals the old one, so listeners rebuild
                // their view.
                dictionary[key] = value;

                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Keys"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Values"));
            }
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public ICollection<TKey> Keys => dictionary.Keys;

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public ICollection<DictValue<TValue>> Values => dictionary.Values;

        #endregion

    }
}
