// The start: plays the host's part (the game and the plugin loader) around the plugin.
using System;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using ItemReroll;
using RoR2;
using UnityEngine.Networking;

// Ghost is hidden and Crown is not available in the run; Husk cannot drop; Coin is neither item nor equipment.
string[] items = { "Sword", "Shield", "Boots", "Ring", "Lens", "Ghost", "Crown" };
string[] equipment = { "Bomb", "Drone", "Jetpack", "Husk" };
// Pickups are numbered items first, then equipment, then other kinds.
string[] pickups = items.Concat(equipment).Append("Coin").ToArray();

ItemCatalog.itemDefs = items.Select(name => new ItemDef { hidden = name == "Ghost" }).ToArray();
EquipmentCatalog.equipmentDefs = equipment.Select(name => new EquipmentDef { canDrop = name != "Husk" }).ToArray();
NetworkServer.active = true;
Run.instance = new Run();
for (int i = 0; i < items.Length - 1; i++)
    Run.instance.availableItems.Add((ItemIndex)i);
for (int i = 0; i < equipment.Length; i++)
    Run.instance.availableEquipment.Add((EquipmentIndex)i);

// --stack N plays the companion plugin with its config's StackSize set to N.
if (args.Length > 1 && args[0] == "--stack")
{
    var companion = new BaseUnityPlugin();
    companion.Config.Bind("General", "StackSize", int.Parse(args[1]));
    Chainloader.PluginInfos["JaldaZo.ThousandItems"] = new PluginInfo { Instance = companion };
    args = args[2..];
}
new ItemRerollPlugin().Awake();

var body = new CharacterBody { inventory = new Inventory() };
foreach (string name in args)
{
    int index = Array.IndexOf(pickups, name);
    if (index < 0)
    {
        Console.WriteLine($"{name}: not in the catalog");
        continue;
    }
    var controller = new GenericPickupController { pickup = new UniquePickup(new PickupIndex(index)) };
    controller.AttemptGrant(body);
    Console.WriteLine($"picked up {name}, granted {pickups[controller.pickup.pickupIndex.value]}");
}
Console.WriteLine("items: " + string.Join(", ", body.inventory.itemStacks.Select(stack => $"{items[(int)stack.Key]} x{stack.Value}")));
var equipped = body.inventory.currentEquipmentIndex;
Console.WriteLine("equipment: " + (equipped == EquipmentIndex.None ? "none" : equipment[(int)equipped]));
