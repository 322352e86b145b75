// The host's part, played here as BepInEx and Unity play it in the game: a small overworld scene
// built through the stand-ins in stubs/, the plug-in created on a GameObject, and a handful of
// frames in which F6 is tapped and held, a panel row is clicked and Escape is pressed. Everything
// printed comes from the plug-in: its log, and each icon and text it drew.
using System;
using System.IO;
using System.Linq;
using ChestFinder;
using UnityEngine;

Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "chestfinder-example");
if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);

var game = At<GameManager>("GameManager", 0f, 0f);
game.IsInitialized = true;
game.SceneType = GameSceneType.Overworld;
var input = At<InputManager>("InputManager", 0f, 0f);
input.SetState(InputManager.InputState.Gameplay, setCursor: true);

var sword = new WeaponDataSO { ID = "sword_legendary", Rarity = Rarity.Legendary, weaponType = WeaponDataSO.WeaponType.Melee };
var bow = new WeaponDataSO { ID = "bow_rare", Rarity = Rarity.Rare, weaponType = WeaponDataSO.WeaponType.Ranged };
var pickaxe = new WeaponDataSO { ID = "pickaxe_common", Rarity = Rarity.Common, weaponType = WeaponDataSO.WeaponType.Pickaxe };
var items = At<ItemManager>("ItemManager", 0f, 0f);
items.Items.AddRange(new ItemDataSO[] { sword, bow, pickaxe });
items.Carriables.Add(new ChestDataSO { ID = "CHEST_UPGRADE_EPIC", Rarity = Rarity.Epic });

// The local player stands inside the cave (x <= 70) with a 30 m range; the camera is 5 m behind.
var player = Player("Local", 40f, 100f, 100f, 100f);
player.PlayerStats.CompassRange.Value = 3f;
game.LocalPlayer = player;
var camera = At<Camera>("Main Camera", 40f, 95f);
camera.transform.position += Vector3.up * 1.6f;
At<CameraManager>("CameraManager", 0f, 0f).MainCamera = camera;
var blank = new Texture2D(16, 16, TextureFormat.RGBA32, false) { name = "CaveEntrySprite (blank placeholder)" };
At<Hud>("Hud", 0f, 0f).HudCompass = new HudCompass
{
    compassSO = new CompassSO { CaveEntrySprite = Sprite.Create(blank, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f)) },
};

At<TreasureChest>("Treasure_Chest_Rare", 42f, 108f).ChestDataSO = new ChestDataSO { Rarity = Rarity.Rare };
At<TreasureChest>("Upgrade_Chest", 36f, 112f).SyncCarriableID = "CHEST_UPGRADE_EPIC";
At<TreasureChest>("Treasure_Chest_Common", 46f, 118f).ChestDataSO = new ChestDataSO { Rarity = Rarity.Common };
var opened = At<TreasureChest>("Treasure_Chest_Opened", 41f, 104f);
opened.isOpened = true;
At<TreasureChest>("Treasure_Chest_Far", 40f, 140f).ChestDataSO = new ChestDataSO { Rarity = Rarity.Legendary };
At<RescuePet>("RescuePet", 38f, 106f);
At<CollectableLoreLog>("LoreLog", 44f, 110f);
At<PickableItem>("Sword", 39f, 104f).ItemDataSO = sword;
At<PickableItem>("Bow", 43f, 115f).SyncItemID = bow.ID;
var held = At<PickableItem>("Pickaxe", 41f, 103f);
held.ItemDataSO = pickaxe;
held.SyncPlayerID = 2;
var friend = Player("Bartholomew the Brave", 45f, 120f, 45f, 150f);
friend.playerClass = (PlayerClass)3;
friend.PlayerEquipment = new PlayerEquipment { EquippedItemID = bow.ID };

// BepInEx creates the plug-in on a GameObject of its own.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

EngineLoop.Run(0.3f);
Show("0.3 s in");
Tap(KeyCode.F6);
Show("F6 tapped");
Tap(KeyCode.F6);
Show("F6 tapped again");
EngineLoop.Press(KeyCode.F6);
EngineLoop.Run(0.6f);
EngineLoop.Release(KeyCode.F6);
EngineLoop.Frame();
Show($"F6 held 0.6 s; input state {input.CurrentInputState}");
var row = EngineLoop.Drawn.Last(d => d.What == "\"Pets\"").Rect;
EngineLoop.Click(new Vector2(row.x + row.width / 2f, row.y + row.height / 2f));
EngineLoop.Frame();
Show("Clicked the Pets row");
Console.WriteLine("chestfinder-icones.txt:");
Console.Write(File.ReadAllText(Path.Combine(Application.persistentDataPath, "TordaNia", "chestfinder-icones.txt")));
Tap(KeyCode.Escape);
Console.WriteLine($"--- Escape pressed; input state {input.CurrentInputState}");
EngineLoop.Run(0.6f);
Show("0.6 s later");

static T At<T>(string name, float x, float z) where T : Component, new()
{
    var go = new GameObject(name);
    go.transform.position = new Vector3(x, 0f, z);
    return go.AddComponent<T>();
}

static FirstPersonController Player(string name, float x, float z, float hp, float maxHp)
{
    var p = At<FirstPersonController>(name, x, z);
    p.playerName = name;
    p.PlayerStats = new PlayerStats { Health = hp, NetworksyncMaxHealth = maxHp };
    return p;
}

static void Tap(KeyCode key)
{
    EngineLoop.Press(key);
    EngineLoop.Frame();
    EngineLoop.Release(key);
    EngineLoop.Frame();
}

// Each icon and text drawn in the last frame, leaving out the black shadows and outlines.
static void Show(string title)
{
    Console.WriteLine($"--- {title} (t = {Time.unscaledTime:0.0} s)");
    foreach (var d in EngineLoop.Drawn.Where(d => d.Color.r + d.Color.g + d.Color.b > 0f))
        Console.WriteLine($"    {d.What,-36} at {d.Rect}");
}
