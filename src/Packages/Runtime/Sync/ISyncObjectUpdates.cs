/*
 * Declares a change event whose argument type carries no data, plus a method that hands the
 * implementer a new TValue to adopt.
 */
using System;

public class SyncObjectChangedEventArgs : EventArgs
{
}

public delegate void SyncObjectChangedEventHandler(object sender, SyncObjectChangedEventArgs e);

public interface ISyncObjectUpdates<TValue>
{
    event SyncObjectChangedEventHandler SyncObjectChanged;
    void ApplyUpdate(TValue newValuesToAssume);
}
