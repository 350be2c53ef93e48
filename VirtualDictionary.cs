using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Wraps a Dictionary and makes the indexer and Add, Remove(key) and Clear virtual, so subclasses
/// can hook changes.
/// </summary>
public class VirtualDictionary<TKey, TValue> : IDictionary<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

    public virtual TValue this[TKey key]
    {
        // A missing key returns default(TValue) instead of throwing KeyNotFoundException. Use
        // ContainsKey or TryGetValue to tell a missing key from a stored default.
        get => _dictionary.TryGetValue(key, out var value) ? value : default;
        // Setting an existing key overwrites its value, while Add throws on a duplicate.
        set => _dictionary[key] = value;
    }

    public ICollection<TKey> Keys => _dictionary.Keys;

    public ICollection<TValue> Values => _dictionary.Values;

    public int Count => _dictionary.Count;

    public bool IsReadOnly => false;

    public virtual void Add(TKey key, TValue value)
    {
        _dictionary.Add(key, value);
    }

    /// <summary>
    /// Goes through the virtual Add, so overrides also see pairs added this way.
    /// </summary>
    public void Add(KeyValuePair<TKey, TValue> item)
    {
        Add(item.Key, item.Value);
    }

    public virtual bool Remove(TKey key)
    {
        return _dictionary.Remove(key);
    }

    public bool Remove(KeyValuePair<TKey, TValue> item)
    {
        return ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Remove(item);
    }

    public virtual void Clear()
    {
        _dictionary.Clear();
    }

    public bool ContainsKey(TKey key)
    {
        return _dictionary.ContainsKey(key);
    }

    public bool Contains(KeyValuePair<TKey, TValue> item)
    {
        return ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item);
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        return _dictionary.TryGetValue(key, out value);
    }

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
    {
        ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        return _dictionary.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
