// Stand-in for the game's types that the plugin calls; the game is not here. The host fills the catalogs and the run.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Object = UnityEngine.Object;

namespace RoR2
{
    public enum ItemIndex { None = -1 }

    public enum EquipmentIndex { None = -1 }

    public enum ItemTier { Tier1, NoTier }

    public enum ItemTag { }

    public class ItemDef
    {
        public bool hidden;
        public ItemTier tier;
        public ItemTag[] tags = [];
    }

    public class EquipmentDef
    {
        public bool canDrop;
    }

    public static class ItemCatalog
    {
        public static ItemDef[] itemDefs = [];
        public static int itemCount => itemDefs.Length;
        /// <summary>
        /// An index outside the array throws here; the game's catalog gives null for it instead.
        /// </summary>
        public static ItemDef GetItemDef(ItemIndex itemIndex) => itemDefs[(int)itemIndex];
    }

    public static class EquipmentCatalog
    {
        public static EquipmentDef[] equipmentDefs = [];
        public static int equipmentCount => equipmentDefs.Length;
        /// <summary>
        /// As with items, an index outside the array throws here, where the game's catalog gives
        /// null.
        /// </summary>
        public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex) => equipmentDefs[(int)equipmentIndex];
    }

    public record struct PickupIndex(int value)
    {
        public static readonly PickupIndex none = new(-1);
    }

    public class PickupDef
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }

    // Pickups are numbered items first, then equipment, then pickups of other kinds, which are neither.
    public static class PickupCatalog
    {
        public static PickupDef GetPickupDef(PickupIndex pickupIndex)
        {
            int value = pickupIndex.value, items = ItemCatalog.itemCount;
            if (value < 0)
                return null;
            if (value < items)
                return new PickupDef { itemIndex = (ItemIndex)value };
            if (value < items + EquipmentCatalog.equipmentCount)
                return new PickupDef { equipmentIndex = (EquipmentIndex)(value - items) };
            return new PickupDef();
        }

        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) => new((int)itemIndex);

        public static PickupIndex FindPickupIndex(EquipmentIndex equipmentIndex) => new(ItemCatalog.itemCount + (int)equipmentIndex);
    }

    public record struct UniquePickup(PickupIndex pickupIndex)
    {
        public UniquePickup WithPickupIndex(PickupIndex index) => this with { pickupIndex = index };
    }

    public class Run : Object
    {
        public static Run instance;
        public HashSet<ItemIndex> availableItems = new();
        public HashSet<EquipmentIndex> availableEquipment = new();

        public bool IsItemAvailable(ItemIndex itemIndex) => availableItems.Contains(itemIndex);
        public bool IsEquipmentAvailable(EquipmentIndex equipmentIndex) => availableEquipment.Contains(equipmentIndex);
    }

    public class CharacterBody : Object
    {
        public Inventory inventory;
    }

    public class Inventory : Object
    {
        public Dictionary<ItemIndex, int> itemStacks = new();
        public EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;

        public void GiveItemPermanent(ItemIndex itemIndex, int count)
        {
            itemStacks.TryGetValue(itemIndex, out int current);
            itemStacks[itemIndex] = current + count;
        }
    }

    public class GenericPickupController
    {
        public UniquePickup pickup;
        public static event Action<CharacterBody, UniquePickup> onPickupConsumed;

        // Gives the current pickup to the body. Never inlined, so that Harmony's patches run.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AttemptGrant(CharacterBody body)
        {
            PickupDef def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
            if (def == null)
                return;
            if (def.itemIndex != ItemIndex.None)
                body.inventory.GiveItemPermanent(def.itemIndex, 1);
            else if (def.equipmentIndex != EquipmentIndex.None)
                body.inventory.currentEquipmentIndex = def.equipmentIndex;
            onPickupConsumed?.Invoke(body, pickup);
        }
    }
}
