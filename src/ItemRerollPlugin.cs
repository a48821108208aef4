/*
 * Rerolls every server-side pickup grant into a random available item or equipment of the same
 * kind, using a Harmony prefix and postfix on GenericPickupController.AttemptGrant. For item
 * rerolls, the prefix stores the candidate pool in the static pendingItemPool. The postfix clears
 * it, so OnPickupConsumed only sees a pool between the prefix and postfix of a grant. While a pool
 * is set, that handler reads a StackSize setting from another plugin and gives that many minus one
 * extra items rolled from the same pool.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ItemReroll
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class ItemRerollPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "JaldaZo.ItemReroll";
        public const string PluginName = "ItemReroll";
        public const string PluginVersion = "1.2.1";

        private const string ThousandItemsGUID = "JaldaZo.ThousandItems";

        // Item pool from the current reroll, consumed by onPickupConsumed
        private static List<PickupIndex> pendingItemPool;

        public void Awake()
        {
            // PatchAll with this type applies only the Harmony-attributed methods declared here;
            // the event subscription is separate and stays for the plugin's lifetime.
            new Harmony(PluginGUID).PatchAll(typeof(ItemRerollPlugin));
            GenericPickupController.onPickupConsumed += OnPickupConsumed;
        }

        // ------------------------------------------------------------
        //  Replace the pickup object with a random item/equipment
        // ------------------------------------------------------------
        [HarmonyPatch(typeof(GenericPickupController), nameof(GenericPickupController.AttemptGrant))]
        [HarmonyPrefix]
        private static void AttemptGrantPrefix(GenericPickupController __instance)
        {
            // Cleared before any early return, so a pool left from an earlier grant can't feed
            // bonus copies to this one.
            pendingItemPool = null;

            // Rerolling runs only on the server during a run; otherwise the original pickup is
            // granted unchanged.
            if (!NetworkServer.active || !Run.instance)
                return;

            UniquePickup original = __instance.pickup;
            PickupDef def = PickupCatalog.GetPickupDef(original.pickupIndex);
            if (def == null)
                return;

            List<PickupIndex> pool;
            // Items and equipment are rerolled only within their own kind, so an item never turns
            // into equipment.
            if (def.itemIndex != ItemIndex.None)
                pool = BuildItemPool();
            else if (def.equipmentIndex != EquipmentIndex.None)
                pool = BuildEquipmentPool();
            else
                return; // neither an item nor an equipment

            // avoid handing the same one back when there are other options
            if (pool.Count > 1)
                pool.Remove(original.pickupIndex);
            // An empty pool means nothing is available to roll, and the pickup keeps its original
            // index; a one-entry pool holding the original rerolls to itself.
            if (pool.Count == 0)
                return;

            PickupIndex chosen = pool[UnityEngine.Random.Range(0, pool.Count)];
            // The original UniquePickup is the base for the new value, with only the chosen index
            // put in.
            __instance.pickup = original.WithPickupIndex(chosen);

            // Only item rerolls arm bonus copies; equipment leaves pendingItemPool null, and the
            // stored pool lacks the original whenever it had other entries.
            if (def.itemIndex != ItemIndex.None)
                pendingItemPool = pool;
        }

        [HarmonyPatch(typeof(GenericPickupController), nameof(GenericPickupController.AttemptGrant))]
        [HarmonyPostfix]
        private static void AttemptGrantPostfix()
        {
            // Runs after the grant, closing the window in which OnPickupConsumed acts.
            pendingItemPool = null;
        }

        private static List<PickupIndex> BuildItemPool()
        {
            var pool = new List<PickupIndex>();
            // Skips missing defs, hidden items, NoTier, one further excluded tier and tag, and
            // items the run doesn't allow.
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                var itemIndex = (ItemIndex)i;
                var itemDef = ItemCatalog.GetItemDef(itemIndex);
                if (itemDef == null) continue;
                if (itemDef.hidden) continue;
                if (itemDef.tier == ItemTier.NoTier) continue;
                if (itemDef.tier == (ItemTier)13) continue;
                if (Array.IndexOf(itemDef.tags, (ItemTag)10) >= 0) continue;
                if (!Run.instance.IsItemAvailable(itemIndex)) continue;

                var pickup = PickupCatalog.FindPickupIndex(itemIndex);
                if (pickup != PickupIndex.none)
                    pool.Add(pickup);
            }
            return pool;
        }

        private static List<PickupIndex> BuildEquipmentPool()
        {
            var pool = new List<PickupIndex>();
            for (int i = 0; i < EquipmentCatalog.equipmentCount; i++)
            {
                var equipIndex = (EquipmentIndex)i;
                var equipDef = EquipmentCatalog.GetEquipmentDef(equipIndex);
                if (equipDef == null) continue;
                // Equipment qualifies only if it can drop and the run allows it.
                if (!equipDef.canDrop) continue;
                if (!Run.instance.IsEquipmentAvailable(equipIndex)) continue;

                var pickup = PickupCatalog.FindPickupIndex(equipIndex);
                if (pickup != PickupIndex.none)
                    pool.Add(pickup);
            }
            return pool;
        }

        // ------------------------------------------------------------
        //  Compat with Thousand Items
        //  Grant the extra copies of its stack size from the rerolled
        //  item pool.
        // ------------------------------------------------------------
        private static int GetThousandItemsStackSize()
        {
            // Returns 1, which turns bonus copies off, when the plugin isn't loaded, has no
            // instance, or lacks an int StackSize entry under General.
            if (!Chainloader.PluginInfos.TryGetValue(ThousandItemsGUID, out var info) || !info.Instance)
                return 1;

            if (!info.Instance.Config.TryGetEntry<int>("General", "StackSize", out var entry))
                return 1;

            return entry.Value;
        }

        private static void OnPickupConsumed(CharacterBody body, UniquePickup pickup)
        {
            var pool = pendingItemPool;
            if (pool == null || pool.Count == 0)
                return;
            if (!NetworkServer.active || !body || !body.inventory)
                return;

            // Example: StackSize 5 gives four extra rolls on top of the granted item; 1, 0 or a
            // negative value gives none.
            int stackSize = GetThousandItemsStackSize();
            if (stackSize <= 1)
                return;

            // Roll the bonus copies locally, then give them all in one call per
            // unique item
            var bonus = new Dictionary<ItemIndex, int>();
            for (int i = 0; i < stackSize - 1; i++)
            {
                var bonusDef = PickupCatalog.GetPickupDef(pool[UnityEngine.Random.Range(0, pool.Count)]);
                if (bonusDef == null || bonusDef.itemIndex == ItemIndex.None)
                    continue;

                // TryGetValue leaves current at 0 for a new key; rolls A, B, A end as A to 2 and B
                // to 1.
                bonus.TryGetValue(bonusDef.itemIndex, out int current);
                bonus[bonusDef.itemIndex] = current + 1;
            }

            var inventory = body.inventory;
            foreach (var kvp in bonus)
            {
                // A failing grant is logged and skipped, so the remaining items are still given.
                try { inventory.GiveItemPermanent(kvp.Key, kvp.Value); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
