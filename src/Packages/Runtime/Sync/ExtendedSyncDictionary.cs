using System;
using Mirror;

public class ExtendedSyncDictionary<TKey, TValue> : SyncDictionary<TKey, TValue>
{
    public new Action<TKey, TValue, TValue> OnRemove;
}
