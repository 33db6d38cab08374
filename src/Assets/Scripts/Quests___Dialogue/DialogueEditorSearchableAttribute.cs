/*
 * Tags a class with a display title and optional group; the dialogue node classes here supply both
 * for editor search.
 */
using System;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class DialogueEditorSearchableAttribute : Attribute
{
    public string Title { get; set; }
    public string Group { get; set; }
    public DialogueEditorSearchableAttribute(string title, string group = null)
    {
        Title = title;
        Group = group;
    }
}
