using System;
using UnityEngine.UIElements;

public class CollectionUI : UIGroupBindable
{
    public static CollectionUI Instance;

    public override void Bind(VisualElement root) => throw new NotImplementedException();

    public void ResetCollections() => throw new NotImplementedException();

    public void AddCollectionState(CollectionState state) => throw new NotImplementedException();

    public void RemoveCollectionState(string typeId) => throw new NotImplementedException();

    public void SetOpen(bool open) => throw new NotImplementedException();

    public void Toggle() => throw new NotImplementedException();
}
