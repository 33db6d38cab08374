using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// A component that the UIGroupManager binds to the view of its UI group.
/// </summary>
public abstract class UIGroupBindable : MonoBehaviour
{
    public string groupId;

    public abstract void Bind(VisualElement root);

    public virtual void OnDestroy()
    {
    }
}
