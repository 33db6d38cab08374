/*
 * Turns the buttons inside a named container into tabs. A click marks that button with the
 * "selected" class, unmarks the others, stores its name in the returned TabState and passes the
 * name to the callback. Install selects the first button without calling the callback, and throws
 * when the container has no buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;

public static class TabController
{
    public class TabState
    {
        public string CurrentTab;
    }

    public static TabState Install(VisualElement root, string tabContainerName, Action<string> onTabSwitch)
    {
        var state = new TabState();
        List<Button> tabs = root.Q<VisualElement>(tabContainerName).Query<Button>().ToList();
        foreach (var tab in tabs)
        {
            tab.clicked += () =>
            {
                Select(state, tabs, tab);
                onTabSwitch(tab.name);
            };
        }
        Select(state, tabs, tabs.First());
        return state;
    }

    private static void Select(TabState state, List<Button> tabs, Button selected)
    {
        foreach (var tab in tabs)
        {
            tab.EnableInClassList("selected", tab == selected);
        }
        state.CurrentTab = selected.name;
    }
}
