using System;
using UnityEngine;
using UnityEngine.UIElements;

public class UIGroupManager : MonoBehaviour
{
    public static UIGroupManager Instance { get; private set; }

    public bool IsAnyFocussed(out Focusable focussed)
    {
        throw new NotImplementedException();
    }
}
