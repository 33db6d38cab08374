using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Puts the view of each UI group into the UIDocument and binds the UIGroupBindables of that group.
/// </summary>
[RequireComponent(typeof(UIDocument))]
public class UIGroupManager : MonoBehaviour
{
    public static UIGroupManager Instance { get; private set; }

    public List<UIGroupDefinition> groups = new();

    private VisualElement root;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        root = GetComponent<UIDocument>().rootVisualElement;
        SkillDragContext.InitRoot(root);

        foreach (var group in groups)
        {
            VisualElement groupRoot = group.visualTreeAsset.Instantiate();
            groupRoot.name = group.groupId;
            root.Add(groupRoot);

            foreach (var bindable in GetComponents<UIGroupBindable>())
            {
                if (bindable.groupId == group.groupId)
                {
                    bindable.Bind(groupRoot);
                }
            }
        }

        foreach (var group in groups)
        {
            if (group.forceBackground)
            {
                root.Q(group.groupId).SendToBack();
            }
        }
    }

    /// <summary>
    /// True when a UI element has the focus (so keys are meant for it, not for the game).
    /// </summary>
    public bool IsAnyFocussed(out Focusable focussed)
    {
        focussed = root?.focusController?.focusedElement;
        return focussed != null;
    }
}
