// Stand-in for Mirror's SyncList and SyncDictionary (Mirror): real collections raising their change callbacks at once on every change. Written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror;

public class SyncList<T> : IList<T>
{
    public enum Operation : byte
    {
        OP_ADD,
        OP_CLEAR,
        OP_INSERT,
        OP_REMOVEAT,
        OP_SET
    }

    protected readonly IList<T> objects;
    readonly IEqualityComparer<T> comparer;

    public Action<int> OnAdd;
    public Action<int> OnInsert;
    public Action<int, T> OnSet;
    public Action<int, T> OnRemove;
    public Action OnClear;
    // T is the new item for OP_ADD / OP_INSERT, the old one for OP_SET / OP_REMOVEAT.
    public Action<Operation, int, T> OnChange;

    public SyncList() : this(EqualityComparer<T>.Default)
    {
    }

    public SyncList(IEqualityComparer<T> comparer)
    {
        this.comparer = comparer ?? EqualityComparer<T>.Default;
        objects = new List<T>();
    }

    public int Count => objects.Count;
    /// <summary>
    /// Always false in this stub. In Mirror it is true wherever the list isn't writable, such as on
    /// a client, and changes made there throw.
    /// </summary>
    public bool IsReadOnly => false;

    /// <summary>
    /// Only raises the callbacks in this stub. Mirror's also records the change to send over the
    /// network and marks the component dirty, so changes here never leave the local list.
    /// </summary>
    protected virtual void AddOperation(Operation op, int index, T oldItem, T newItem)
    {
        switch (op)
        {
            case Operation.OP_ADD:
                OnAdd?.Invoke(index);
                break;
            case Operation.OP_INSERT:
                OnInsert?.Invoke(index);
                break;
            case Operation.OP_SET:
                OnSet?.Invoke(index, oldItem);
                break;
            case Operation.OP_REMOVEAT:
                OnRemove?.Invoke(index, oldItem);
                break;
            case Operation.OP_CLEAR:
                OnClear?.Invoke();
                break;
        }
        OnChange?.Invoke(op, index, op == Operation.OP_ADD || op == Operation.OP_INSERT ? newItem : oldItem);
    }

    public void Add(T item)
    {
        objects.Add(item);
        AddOperation(Operation.OP_ADD, objects.Count - 1, default, item);
    }

    public void Insert(int index, T item)
    {
        objects.Insert(index, item);
        AddOperation(Operation.OP_INSERT, index, default, item);
    }

    // OnClear runs before the items go, so handlers can still read them.
    public void Clear()
    {
        AddOperation(Operation.OP_CLEAR, 0, default, default);
        objects.Clear();
    }

    public bool Contains(T item) => IndexOf(item) >= 0;

    public void CopyTo(T[] array, int index) => objects.CopyTo(array, index);

    public int IndexOf(T item)
    {
        for (int i = 0; i < objects.Count; i++)
        {
            if (comparer.Equals(item, objects[i]))
            {
                return i;
            }
        }
        return -1;
    }

    public int FindIndex(Predicate<T> match)
    {
        for (int i = 0; i < objects.Count; i++)
        {
            if (match(objects[i]))
            {
                return i;
            }
        }
        return -1;
    }

    public bool Remove(T item)
    {
        int index = IndexOf(item);
        if (index < 0)
        {
            return false;
        }
        RemoveAt(index);
        return true;
    }

    public void RemoveAt(int index)
    {
        T oldItem = objects[index];
        objects.RemoveAt(index);
        AddOperation(Operation.OP_REMOVEAT, index, oldItem, default);
    }

    // Setting an equal item changes nothing and raises nothing.
    public T this[int i]
    {
        get => objects[i];
        set
        {
            if (!comparer.Equals(objects[i], value))
            {
                T oldItem = objects[i];
                objects[i] = value;
                AddOperation(Operation.OP_SET, i, oldItem, value);
            }
        }
    }

    public IEnumerator<T> GetEnumerator() => objects.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class SyncDictionary<TKey, TValue> : IDictionary<TKey, TValue>
{
    public enum Operation : byte
    {
        OP_ADD,
        OP_CLEAR,
        OP_REMOVE,
        OP_SET
    }

    protected readonly IDictionary<TKey, TValue> objects;

    public Action<TKey> OnAdd;
    public Action<TKey, TValue> OnSet;
    public Action<TKey, TValue> OnRemove;
    public Action OnClear;
    // TValue is the new value for OP_ADD, the old one for OP_SET / OP_REMOVE.
    public Action<Operation, TKey, TValue> OnChange;

    public SyncDictionary() : this(new Dictionary<TKey, TValue>())
    {
    }

    public SyncDictionary(IDictionary<TKey, TValue> objects)
    {
        this.objects = objects;
    }

    public int Count => objects.Count;
    /// <summary>
    /// Always false here, unlike Mirror, where a dictionary that isn't writable, such as on a
    /// client, is read-only.
    /// </summary>
    public bool IsReadOnly => false;
    public ICollection<TKey> Keys => objects.Keys;
    public ICollection<TValue> Values => objects.Values;

    /// <summary>
    /// As in SyncList, this only raises the callbacks; no change is recorded for sending.
    /// </summary>
    protected virtual void AddOperation(Operation op, TKey key, TValue oldItem, TValue newItem)
    {
        switch (op)
        {
            case Operation.OP_ADD:
                OnAdd?.Invoke(key);
                break;
            case Operation.OP_SET:
                OnSet?.Invoke(key, oldItem);
                break;
            case Operation.OP_REMOVE:
                OnRemove?.Invoke(key, oldItem);
                break;
            case Operation.OP_CLEAR:
                OnClear?.Invoke();
                break;
        }
        OnChange?.Invoke(op, key, op == Operation.OP_ADD ? newItem : oldItem);
    }

    public virtual TValue this[TKey key]
    {
        get => objects[key];
        set
        {
            if (objects.TryGetValue(key, out TValue oldItem))
            {
                objects[key] = value;
                AddOperation(Operation.OP_SET, key, oldItem, value);
            }
            else
            {
                objects[key] = value;
                AddOperation(Operation.OP_ADD, key, default, value);
            }
        }
    }

    public virtual void Add(TKey key, TValue value)
    {
        objects.Add(key, value);
        AddOperation(Operation.OP_ADD, key, default, value);
    }

    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

    public virtual bool Remove(TKey key)
    {
        if (objects.TryGetValue(key, out TValue oldItem) && objects.Remove(key))
        {
            AddOperation(Operation.OP_REMOVE, key, oldItem, default);
            return true;
        }
        return false;
    }

    public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

    // OnClear runs before the entries go, so handlers can still read them.
    public virtual void Clear()
    {
        AddOperation(Operation.OP_CLEAR, default, default, default);
        objects.Clear();
    }

    public bool ContainsKey(TKey key) => objects.ContainsKey(key);

    public bool TryGetValue(TKey key, out TValue value) => objects.TryGetValue(key, out value);

    public bool Contains(KeyValuePair<TKey, TValue> item) => objects.Contains(item);

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => objects.CopyTo(array, arrayIndex);

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => objects.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
