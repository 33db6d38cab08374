using System;
using UnityEngine.UIElements;

public static class TabController
{
    public class TabState
    {
        public string CurrentTab;
    }

    public static TabState Install(VisualElement root, string tabContainerName, Action<string> onTabSwitch) => throw new NotImplementedException();
}
