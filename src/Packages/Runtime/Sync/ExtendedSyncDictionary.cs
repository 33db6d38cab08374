using System;
using System.Linq;
using Mirror;

/// <summary>
/// A SyncDictionary that watches its values: a value that reports a change (ISyncObjectUpdates) is set again,
/// so the change is synced; a value set again updates the one already there (ApplyUpdate) instead of replacing it.
/// </summary>
public class ExtendedSyncDictionary<TKey, TValue> : SyncDictionary<TKey, TValue>
{
    public new Action<TKey, TValue, TValue> OnRemove;

    public override TValue this[TKey key]
    {
        get => base[key];
        set
        {
            if (objects.TryGetValue(key, out TValue current) && current is ISyncObjectUpdates<TValue> updates)
            {
                updates.ApplyUpdate(value);
                value = current;
            }
            base[key] = value;
        }
    }

    protected override void AddOperation(Operation op, TKey key, TValue oldItem, TValue newItem)
    {
        if (op == Operation.OP_CLEAR)
        {
            foreach (TValue value in objects.Values)
            {
                Unwatch(value);
            }
        }
        else if (!ReferenceEquals(oldItem, newItem))
        {
            Unwatch(oldItem);
            Watch(newItem);
        }
        base.AddOperation(op, key, oldItem, newItem);
        if (op == Operation.OP_REMOVE)
        {
            OnRemove?.Invoke(key, oldItem, newItem);
        }
    }

    private void Watch(TValue value)
    {
        if (value is ISyncObjectUpdates<TValue> updates)
        {
            updates.SyncObjectChanged += OnValueChanged;
        }
    }

    private void Unwatch(TValue value)
    {
        if (value is ISyncObjectUpdates<TValue> updates)
        {
            updates.SyncObjectChanged -= OnValueChanged;
        }
    }

    private void OnValueChanged(object sender, SyncObjectChangedEventArgs e)
    {
        TKey key = objects.First(pair => ReferenceEquals(pair.Value, sender)).Key;
        this[key] = (TValue)sender;
    }
}
