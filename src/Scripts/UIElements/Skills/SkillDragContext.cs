/*
 * Holds the one skill being dragged in the UI as static state, shared by whichever element starts
 * a drag and whichever ends it. A drag starts with SetDraggedSkill and ends with FinishDrag, which
 * passes the drop slot (or null) to the optional callback. InitRoot must be called on the root
 * element to add the image that follows the pointer during a drag.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public static class SkillDragContext
{
    private static CastableSkill draggedSkill;
    private static Action<byte?> droppedCallback;

    public static void SetDraggedSkill(CastableSkill skill, Action<byte?> callback = null)
    {
        draggedSkill = skill;
        droppedCallback = callback;
    }

    public static CastableSkill GetSkill()
    {
        return draggedSkill;
    }

    public static void FinishDrag(byte? slotIndex = null)
    {
        if(droppedCallback != null)
        {
            droppedCallback(slotIndex);
            // Cleared after the call, so a callback fires at most once per SetDraggedSkill.
            droppedCallback = null;
        }
        draggedSkill = null;
    }

    internal static void InitRoot(VisualElement root)
    {
        // A 50x50 image that stays hidden until a drag is in progress. Picking is ignored so it
        // never catches pointer events meant for elements beneath it.
        Image dragVisual = new()
        {
            name = "dragVisual",
            pickingMode = PickingMode.Ignore,
            style =
            {
                position = Position.Absolute,
                top = 0,
                left = 0,
                width = 50,
                height = 50,
                backgroundColor = new StyleColor(new Color(0.3f, 0.3f, 0.3f)),
                display = DisplayStyle.None,
                opacity = 0.8f,
                borderTopLeftRadius = 5,
                borderTopRightRadius = 5,
                borderBottomRightRadius = 5,
                borderBottomLeftRadius = 5
            }
        };
        root.Add(dragVisual);

        root.RegisterCallback<PointerUpEvent>(evt =>
        {
            dragVisual.style.display = DisplayStyle.None;
            FinishDrag(null);
        });

        root.RegisterCallback<PointerMoveEvent>(evt =>
        {
            if (draggedSkill != null)
            {
                dragVisual.style.display = DisplayStyle.Flex;
                dragVisual.BringToFront();
                // Centers the image on the pointer: with the pointer at (200, 100) and a 50x50
                // size, the image sits at left 175, top 75.
                dragVisual.style.left = evt.position.x - dragVisual.style.width.value.value * 0.5f;
                dragVisual.style.top = evt.position.y - dragVisual.style.height.value.value * 0.5f;
                SkillData skillData = draggedSkill.skillData;
                if (skillData.icon)
                {
                    dragVisual.sprite = skillData.icon;
                }
            }
            else
            {
                dragVisual.style.display = DisplayStyle.None;
            }
        });
    }
}
