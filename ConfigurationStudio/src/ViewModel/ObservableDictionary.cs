using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// A dictionary that reports each change as one KeyValuePair: Add for a new key, Replace for a
    /// write to an existing key.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : INotifyCollectionChanged
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public TValue this[TKey key]
        {
            get { return _items[key]; }
            set
            {
                TValue oldValue;

                if (_items.TryGetValue(key, out oldValue))
                {
                    _items[key] = value;
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, oldValue)));
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        /// <summary>
        /// Keys and Values are copies, so values may be written while they are enumerated.
        /// </summary>
        public List<TKey> Keys
        {
            get { return _items.Keys.ToList(); }
        }

        public List<TValue> Values
        {
            get { return _items.Values.ToList(); }
        }

        public bool ContainsKey(TKey key)
        {
            return _items.ContainsKey(key);
        }

        public void Add(TKey key, TValue value)
        {
            _items.Add(key, value);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler handler = CollectionChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
