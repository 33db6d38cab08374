/*
 * A serializable pairing of a group id with a UI Toolkit tree asset and a flag.
 */
using UnityEngine.UIElements;
using System;

[Serializable]
public struct UIGroupDefinition {
    public string groupId;
    public VisualTreeAsset visualTreeAsset;
    public bool forceBackground;
}
