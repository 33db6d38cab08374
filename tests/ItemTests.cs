/*
 * Exercises items for a logged-in player: picking up world items with their delay, the inventory
 * window as shown in the screen dump, using, moving and dropping items, the spawn chat command,
 * persistence across a host restart, and dragging the window. Each test starts from a fresh login,
 * and results are read from the screen text, from components in the scene and from captured log
 * lines. Some checks call a private server command by reflection to reach cases that the input
 * steps can't produce.
 */
using System.Linq;
using System.Reflection;
using OddSpell.Example;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 6: the item database, the inventory window, picking up, using, moving and dropping.
/// </summary>
public class ItemTests : Game
{
    /// <summary>
    /// Runs after the base constructor has started the host, so every test begins logged in with
    /// the default account.
    /// </summary>
    public ItemTests()
    {
        LogIn();
    }

    /// <summary>
    /// Evaluated on each access, so it follows the current local player, including after a restart.
    /// </summary>
    static PlayerInventory Inventory => Player.GetComponent<PlayerInventory>();

    /// <summary>
    /// Collects the world items that exist at the moment of access, so the same expression gives
    /// the state before and after a step.
    /// </summary>
    static WorldItem[] WorldItems => Object.FindObjectsOfType<WorldItem>();

    [Fact]
    public void PickUpPutsTheItemInTheInventoryAfterTheAnimation()
    {
        // Holding the key for 1.5 s walks the player to the potion. After 0.4 s the pickup is
        // still under way and the item still exists, and after a further 0.3 s (0.7 s in total) it
        // has been taken.
        Run("hold a 1.5", "key g", "wait 0.4");
        Assert.Contains(WorldItems, item => item.itemId == "health_potion");
        Run("wait 0.3");
        Assert.DoesNotContain(WorldItems, item => item.itemId == "health_potion");
        Assert.Contains("slot0: Health Potion", Run("key i", "screen"));
    }

    [Fact]
    public void PickUpRefusesAFarItemAndASecondRequestAndPutsTheItemBackWhenTheInventoryIsFull()
    {
        WorldItem item = WorldItems.Single(item => item.itemId == "health_potion");
        // Twenty-four swords leave exactly one slot free, so the pickup is allowed to start. The
        // sword added later fills that last slot while the animation runs.
        for (int i = 0; i < 24; i++)
        {
            Inventory.AddItem("wooden_sword");
        }
        // The command is private, so it is invoked by reflection. The first call comes before any
        // walking, so the item is out of range; the two calls after walking are back to back, so
        // the second one finds a pickup already under way.
        MethodInfo request = typeof(PlayerItemCollector).GetMethod("CmdRequestPickup", BindingFlags.Instance | BindingFlags.NonPublic);
        request.Invoke(Player.GetComponent<PlayerItemCollector>(), new object[] { item.netIdentity });
        Assert.Contains(logs, log => log.EndsWith("is not near the player."));
        Run("hold a 1.5");
        request.Invoke(Player.GetComponent<PlayerItemCollector>(), new object[] { item.netIdentity });
        request.Invoke(Player.GetComponent<PlayerItemCollector>(), new object[] { item.netIdentity });
        Assert.Contains(logs, log => log.EndsWith("is already being picked up."));
        // The last slot fills during the animation
        Inventory.AddItem("wooden_sword");
        Run("wait 0.7");
        Assert.Contains("No empty slots available in inventory.", logs);
        // The failed pickup must leave the item as it was: it still exists, it is no longer
        // flagged as being picked up, and it is back at its position at full scale.
        Assert.True(item);
        Assert.False(item.isBeingPickedUp);
        Assert.Equal((new Vector3(-4, 0.5f), Vector3.one), (item.transform.position, item.transform.localScale));
    }

    [Fact]
    public void PickUpWithAFullInventoryRefusesBeforeTheAnimationAndCanBeTriedAgain()
    {
        WorldItem item = WorldItems.Single(item => item.itemId == "health_potion");
        // Twenty-five swords fill every slot before the walk, so the refusal comes at the key
        // press, before any animation changes the item's scale.
        for (int i = 0; i < 25; i++)
        {
            Inventory.AddItem("wooden_sword");
        }
        Run("hold a 1.5", "key g", "wait 0.7", "key g");
        // Each of the two presses is refused, and the unchanged scale shows that no animation
        // started.
        Assert.Equal(2, logs.Count(log => log == "No empty slots available in inventory."));
        Assert.Equal(Vector3.one, item.transform.localScale);
        Inventory.RemoveItem(0);
        Run("key g", "wait 0.7");
        // Unity's bool conversion is false once the object is destroyed, so this confirms that the
        // retry after freeing slot 0 took the item.
        Assert.False(item);
        Assert.Equal(1, Inventory.CountItem("health_potion"));
    }

    [Fact]
    public void InventoryWindowFollowsAddsAndRemovesAndTheToggleKey()
    {
        // The second argument chooses the slot, as the slot3 check on the screen shows.
        Inventory.AddItem("health_potion", 3);
        Assert.Contains("slot3: Health Potion", Run("key i", "screen"));
        Inventory.RemoveItem(3);
        Assert.DoesNotContain("Health Potion", Run("screen"));
        // The first key press opens the window and the second one closes it.
        Assert.DoesNotContain("slot0", Run("key i", "screen"));
        // While the chat input has the focus, the key is typed, not a toggle
        Assert.DoesNotContain("slot0", Run("key enter", "key i", "screen"));
    }

    [Fact]
    public void UsingAHealItemHealsAndUsesItUpAndAnEquipItemStaysAndUseEndsTheSelection()
    {
        TargetHealth health = Player.GetComponent<TargetHealth>();
        health.currentHealth = 50;
        Inventory.AddItem("health_potion");
        Inventory.AddItem("watchplant_leaf");
        Inventory.AddItem("wooden_sword");
        // Use ends the selection: the next click selects the sword instead of moving the leaf onto it
        string screen = Run("key i", "click slot0", "click useButton", "click slot1", "click useButton", "click slot2", "click useButton", "screen");
        // Only the potion heals: 50 + 25 = 75, shown by a floating object named after the amount.
        // The potion is used up, the sword is equipped but stays in its slot, and the leaf remains
        // in slot 1.
        Assert.Equal(75, health.currentHealth);
        Assert.Contains(Object.FindObjectsOfType<Transform>(), shown => shown.name == "heal 25");
        Assert.Equal(0, Inventory.CountItem("health_potion"));
        Assert.Equal(1, Inventory.CountItem("wooden_sword"));
        Assert.Contains("Equipped Wooden Sword in slot weapon", logs);
        Assert.Contains("slot1: Watchplant Leaf", screen);
        Assert.Contains("slot2: Wooden Sword", screen);
    }

    [Fact]
    public void MovingGoesToAnEmptySlotOrSwaps()
    {
        Inventory.AddItem("health_potion");
        Inventory.AddItem("wooden_sword");
        // Clicking slot 0 and then slot 4 moves the potion into an empty slot. Clicking slot 1 and
        // then slot 4 swaps the two items, so the sword ends in slot 4, the potion in slot 1, and
        // slot 0 is left empty.
        string screen = Run("key i", "click slot0", "click slot4", "click slot1", "click slot4", "screen");
        Assert.Contains("slot1: Health Potion", screen);
        Assert.Contains("slot4: Wooden Sword", screen);
        Assert.DoesNotContain("slot0: ", screen);
    }

    [Fact]
    public void DroppingPutsTheItemIntoTheWorldAtThePlayer()
    {
        Inventory.AddItem("wooden_sword");
        Run("key i", "click slot0", "click dropButton");
        WorldItem drop = WorldItems.Single(item => item.itemId == "wooden_sword");
        // The drop takes the player's position and the player's scene, which matters when more
        // than one scene is loaded.
        Assert.Equal(Player.transform.position, drop.transform.position);
        Assert.Equal(Player.scene, drop.gameObject.scene);
        Assert.Equal("WoodenSword", drop.GetComponentInChildren<SpriteRenderer>().sprite.name);
        Assert.Equal(0, Inventory.CountItem("wooden_sword"));
    }

    [Fact]
    public void SpawnItemCommandDropsAnItemOrSaysItIsUnknown()
    {
        // A chat command needs three steps: Enter opens the input, the text is typed, and Enter
        // sends it.
        Run("key enter", "type /spawnitem wooden_sword", "key enter");
        Assert.Single(WorldItems, item => item.itemId == "wooden_sword");
        Assert.Contains("Item with ID 'nothing' not found.", Run("key enter", "type /spawnitem nothing", "key enter", "screen"));
    }

    [Fact]
    public void InventoryIsThereAfterLoggingInAgain()
    {
        // The item goes into slot 2, so the slot2 line seen after the restart can only come from
        // the saved inventory.
        Inventory.AddItem("wooden_sword", 2);
        Host.Stop();
        Host.Start();
        LogIn();
        Assert.Contains("slot2: Wooden Sword", Run("key i", "screen"));
    }

    [Fact]
    public void DraggingTheTitleBarMovesTheWindowAndTheHandleResizesIt()
    {
        // Dragging the title bar onto a named element sets the position. Dragging the resize
        // handle with no target afterwards changes only the width, to 910, while the position
        // stays the same.
        Assert.Contains("window at (50, 570), 0x0", Run("key i", "drag window-titlebar slot24", "screen"));
        Assert.Contains("window at (50, 570), 910x0", Run("drag window-resize-handle", "screen"));
    }
}
