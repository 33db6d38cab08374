/*
 * UI Toolkit tile for one collectible. When discovered it shows the icon and name; otherwise it
 * shows a placeholder image and "???". It raises OnCollectibleSelected when pressed. The
 * constructor builds the icon container and label, fills them and then hooks pointer input, and
 * SetDiscovered updates the tile later.
 */
using System;
using UnityEngine.UIElements;

public class CollectibleItem : VisualElement
{
    private readonly CollectibleData data;
    private bool isDiscovered;
    private VisualElement iconElement;
    private Label nameLabel;

    // Event triggered when this collectible is selected.
    // It passes the associated CollectibleData and whether it is discovered.
    public event Action<CollectibleData, bool> OnCollectibleSelected;

    public CollectibleItem(CollectibleData data, bool isDiscovered)
    {
        this.data = data;
        this.isDiscovered = isDiscovered;
        AddToClassList("collectible-item");
        SetupLayout();
        PopulateData();
        // Registered for the trickle-down phase, so a press on the icon or label child still
        // reaches this handler on its way down.
        RegisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.TrickleDown);
    }

    private void SetupLayout()
    {
        iconElement = new VisualElement();
        iconElement.AddToClassList("collectible-icon");
        Add(iconElement);

        nameLabel = new Label();
        nameLabel.AddToClassList("collectible-name");
        Add(nameLabel);
    }

    private void PopulateData()
    {
        // The icon is rebuilt on every call, so repeated calls never stack images.
        iconElement.Clear();

        var iconImage = new Image();
        iconImage.AddToClassList("icon-image");

        if (isDiscovered && data.icon != null)
        {
            iconImage.sprite = data.icon;
        }
        else
        {
            // Without a sprite the image gets the undiscovered class, and this also happens when a
            // discovered collectible has no icon.
            iconImage.AddToClassList("undiscovered");
        }
        iconElement.Add(iconImage);

        nameLabel.text = isDiscovered ? data.displayName : "???";

        if (isDiscovered)
        {
            AddToClassList("discovered");
            RemoveFromClassList("undiscovered");
        }
        else
        {
            AddToClassList("undiscovered");
            RemoveFromClassList("discovered");
        }
    }

    private void OnPointerDown(PointerDownEvent evt)
    {
        // Trigger the event with the associated collectible data.
        OnCollectibleSelected?.Invoke(data, isDiscovered);
    }

    public void SetDiscovered(bool discovered)
    {
        // Does nothing when the state is unchanged. Becoming discovered patches the existing image
        // and label in place; going back to undiscovered rebuilds everything through PopulateData.
        if (discovered != isDiscovered)
        {
            isDiscovered = discovered;
            if (discovered)
            {
                AddToClassList("discovered");
                RemoveFromClassList("undiscovered");

                if (data.icon != null)
                {
                    var iconImage = iconElement.Q<Image>();
                    if (iconImage != null)
                    {
                        iconImage.sprite = data.icon;
                        iconImage.RemoveFromClassList("undiscovered");
                    }
                }

                nameLabel.text = data.displayName;
            }
            else
            {
                PopulateData();
            }
        }
    }
}
