/*
 * Checks the plugin's rerolls by granting pickups through the stub controller and reading both the
 * pickup left on the controller and the inventory it filled. xUnit builds a new instance for every
 * test, so the constructor resets the shared catalogs, run, server flag and plugin list each time.
 * The static constructor calls Awake only once, before any test runs. Tests that need the
 * stack-size setting register a companion plugin first.
 */
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine.Networking;
using Xunit;

namespace ItemReroll.Tests
{
    // One class, so that tests sharing the static catalogs and run never overlap.
    public class ItemRerollTests
    {
        static ItemRerollTests()
        {
            new ItemRerollPlugin().Awake();
        }

        /// <summary>
        /// A new body per test, so item stacks never carry over.
        /// </summary>
        private readonly CharacterBody body = new CharacterBody { inventory = new Inventory() };

        // Items 1 to 5 each break one rule of the item pool, leaving 0 and 6. Equipment 1 cannot drop and
        // 2 is not available, leaving 0 and 3. Pickup 11 is a coin.
        public ItemRerollTests()
        {
            // With seven items, pickups 0 to 6 are items and 7 to 10 are equipment 0 to 3. That
            // puts the allowed equipment 0 and 3 at pickups 7 and 10.
            ItemCatalog.itemDefs = [new(), new() { hidden = true }, new() { tier = ItemTier.NoTier }, new() { tier = (ItemTier)13 }, new() { tags = [(ItemTag)10] }, new(), new()];
            EquipmentCatalog.equipmentDefs = [new() { canDrop = true }, new(), new() { canDrop = true }, new() { canDrop = true }];
            NetworkServer.active = true;
            Run.instance = new Run();
            foreach (int i in new[] { 0, 1, 2, 3, 4, 6 })
                Run.instance.availableItems.Add((ItemIndex)i);
            foreach (int i in new[] { 0, 1, 3 })
                Run.instance.availableEquipment.Add((EquipmentIndex)i);
            // Clearing the list keeps a companion registered by an earlier test from changing
            // later results.
            Chainloader.PluginInfos.Clear();
        }

        private int Grant(int pickup)
        {
            var controller = new GenericPickupController { pickup = new UniquePickup(new PickupIndex(pickup)) };
            controller.AttemptGrant(body);
            // Returns the index left on the controller after the grant, so a value other than the
            // input shows a reroll.
            return controller.pickup.pickupIndex.value;
        }

        private static void PlayCompanion(int stackSize)
        {
            var companion = new BaseUnityPlugin();
            companion.Config.Bind("General", "StackSize", stackSize);
            // The stack size is read only through this key and the General/StackSize entry.
            Chainloader.PluginInfos["JaldaZo.ThousandItems"] = new PluginInfo { Instance = companion };
        }

        [Fact]
        public void ItemIsRerolledToTheOnlyOtherAllowedItem()
        {
            Assert.Equal(6, Grant(0));
            Assert.Equal(1, body.inventory.itemStacks[(ItemIndex)6]);
            Assert.Single(body.inventory.itemStacks);
        }

        [Fact]
        public void EquipmentIsRerolledToTheOnlyOtherAllowedEquipment()
        {
            Assert.Equal(10, Grant(7));
            Assert.Equal((EquipmentIndex)3, body.inventory.currentEquipmentIndex);
        }

        [Fact]
        public void GuardsLeaveThePickupUnchanged()
        {
            Assert.Equal(11, Grant(11));
            // With item 6 gone, item 0 is the only allowed item and has nothing to reroll to. Once
            // availability is cleared, not even item 0 is allowed.
            Run.instance.availableItems.Remove((ItemIndex)6);
            Assert.Equal(0, Grant(0));
            Run.instance.availableItems.Clear();
            Assert.Equal(0, Grant(0));
            NetworkServer.active = false;
            Assert.Equal(7, Grant(7));
            NetworkServer.active = true;
            // The stub grant ignores the run, so equipment is still granted here.
            Run.instance = null;
            Assert.Equal(7, Grant(7));
            // Both unchanged grants of item 0 were still given, one copy each.
            Assert.Equal(2, body.inventory.itemStacks[(ItemIndex)0]);
        }

        [Fact]
        public void StackSizeGivesBonusCopiesOfItemsOnly()
        {
            PlayCompanion(4);
            Grant(0);
            // Pickup 7 becomes equipment, which adds no item stack, so the inventory still holds
            // only item 6.
            Grant(7);
            Assert.Equal(4, body.inventory.itemStacks[(ItemIndex)6]);
            Assert.Single(body.inventory.itemStacks);
        }

        [Fact]
        public void StackSizeOfZeroGivesNoBonus()
        {
            PlayCompanion(0);
            Grant(0);
            Assert.Equal(1, body.inventory.itemStacks[(ItemIndex)6]);
        }
    }
}
