/*
 * Sets up and tears down one test's scene: the constructor captures Console output, clears static
 * state left by earlier tests and writes the optional toggles file before building the managers,
 * camera and local player that Plugin looks up once Start adds it. Helpers place objects, drive
 * keys, clicks and time through EngineLoop, and read back what was drawn and logged; tests run one
 * at a time because World swaps Console.Out and static singletons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ChestFinder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChestFinder.Tests;

/// <summary>
/// A fresh overworld scene for one test: the local player inside the cave at (40, 0, 100) with a
/// 30 m range, a camera 5 m behind, and the log captured. src/ keeps static state, so the toggles
/// are put back to "not loaded" and every item id is unique to the process.
/// </summary>
internal sealed class World : IDisposable
{
    /// <summary>
    /// This counter is shared across all World instances and never reset, so weapon ids keep
    /// counting up through the run.
    /// </summary>
    private static int _ids;
    private readonly TextWriter _console = Console.Out;
    public readonly StringWriter Log = new();
    /// <summary>
    /// Each World gets a new GUID folder, so no test sees another test's toggles file.
    /// </summary>
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "chestfinder-tests", Guid.NewGuid().ToString("N"));
    public readonly GameManager Game;
    public readonly InputManager InputManager;
    public readonly ItemManager Items;
    public readonly FirstPersonController Player;

    public World(string? toggles = null)
    {
        // Redirected first, so anything the plug-in logs from its load onward lands in Log.
        Console.SetOut(Log);
        EngineLoop.Reset();
        // Clears the players and singletons kept in statics by the previous test, so none of its
        // objects are found.
        FirstPersonController.LocalPlayers.Clear();
        GameManager.Instance = null!; ItemManager.Instance = null!; CameraManager.Instance = null!; Hud.Instance = null!;
        Application.systemLanguage = SystemLanguage.English;
        Application.persistentDataPath = DataDir;
        // The file is written before ForgetToggles and before Plugin starts, because the toggles
        // are loaded once and a later write would be missed.
        if (toggles != null)
        {
            Directory.CreateDirectory(Path.Combine(DataDir, "TordaNia"));
            File.WriteAllText(TogglesFile, toggles);
        }
        ForgetToggles();

        Game = new GameObject("GameManager").AddComponent<GameManager>();
        Game.IsInitialized = true;
        Game.SceneType = GameSceneType.Overworld;
        InputManager = new GameObject("InputManager").AddComponent<InputManager>();
        InputManager.SetState(global::InputManager.InputState.Gameplay, setCursor: true);
        Items = new GameObject("ItemManager").AddComponent<ItemManager>();
        var camera = At<Camera>("Main Camera", 40f, 1.6f, 95f);
        new GameObject("CameraManager").AddComponent<CameraManager>().MainCamera = camera;
        Player = NewPlayer("Local", 40f, 100f);
        // CompassRange value 3 is the one the tests read as 30 m.
        Player.PlayerStats.CompassRange.Value = 3f;
        Game.LocalPlayer = Player;
    }

    /// <summary>IconToggles as before its one load: every kind on, path not yet read.</summary>
    public static void ForgetToggles()
    {
        var type = typeof(IconToggles);
        // This reaches private static fields by reflection: if one is renamed, GetField returns
        // null and the ! leads to a NullReferenceException here.
        type.GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
        type.GetField("_path", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        // Fills the existing On array in place, so every kind reads as on again.
        Array.Fill((bool[])type.GetField("On", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!, true);
    }

    public string TogglesFile => Path.Combine(DataDir, "TordaNia", "chestfinder-icones.txt");

    public T At<T>(string name, float x, float y, float z) where T : Component, new()
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, y, z);
        return go.AddComponent<T>();
    }

    public FirstPersonController NewPlayer(string name, float x, float z, float hp = 100f, float max = 100f)
    {
        var p = At<FirstPersonController>(name, x, 0f, z);
        p.playerName = name;
        p.PlayerStats = new PlayerStats { Health = hp, NetworksyncMaxHealth = max };
        return p;
    }

    public TreasureChest Chest(string name, float x, float z, Rarity? rarity)
    {
        var chest = At<TreasureChest>(name, x, 0f, z);
        // A null rarity leaves ChestDataSO unset, which gives the chest with no data.
        if (rarity.HasValue) chest.ChestDataSO = new ChestDataSO { Rarity = rarity.Value };
        return chest;
    }

    public WeaponDataSO Weapon(Rarity rarity, WeaponDataSO.WeaponType type = WeaponDataSO.WeaponType.Melee)
    {
        // The pre-increment makes the first id weapon1, and registering the weapon in Items lets
        // id-only lookups resolve it.
        var weapon = new WeaponDataSO { ID = "weapon" + ++_ids, Rarity = rarity, weaponType = type };
        Items.Items.Add(weapon);
        return weapon;
    }

    public PickableItem Dropped(ItemDataSO item, float x, float z, bool byId = false)
    {
        var p = At<PickableItem>("Pickup", x, 0f, z);
        // Setting byId fills only SyncItemID, so the item has to be resolved through the
        // ItemManager.
        if (byId) p.SyncItemID = item.ID; else p.ItemDataSO = item;
        return p;
    }

    public void Start() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    public void Frames(float seconds) => EngineLoop.Run(seconds);

    public void Tap(KeyCode key)
    {
        EngineLoop.Press(key);
        EngineLoop.Frame();
        EngineLoop.Release(key);
        EngineLoop.Frame();
    }

    public void HoldF6()
    {
        // Holds F6 for 0.6 s, then releases it; the tests rely on this to open the panel.
        EngineLoop.Press(KeyCode.F6);
        Frames(0.6f);
        EngineLoop.Release(KeyCode.F6);
        EngineLoop.Frame();
    }

    /// <summary>Clicks the middle of the text last drawn as given.</summary>
    public void Click(string text)
    {
        var r = Text(text).Last().Rect;
        EngineLoop.Click(new Vector2(r.x + r.width / 2f, r.y + r.height / 2f));
        // A frame after the click lets the plug-in react before the caller asserts.
        EngineLoop.Frame();
    }

    /// <summary>What was drawn under that name, leaving out black shadows and outlines.</summary>
    public IEnumerable<Drawn> Drawn(string what) =>
        EngineLoop.Drawn.Where(d => d.What == what && d.Color.r + d.Color.g + d.Color.b > 0f);

    /// <summary>
    /// Text draws are recorded under the string wrapped in double quotes.
    /// </summary>
    public IEnumerable<Drawn> Text(string text) => Drawn("\"" + text + "\"");

    public bool Shows(string text) => Text(text).Any();

    /// <summary>
    /// Distinct keeps first-seen order, so tests can assert the order in which labels appear.
    /// </summary>
    public string[] Texts => EngineLoop.Drawn.Where(d => d.What.StartsWith('"')).Select(d => d.What.Trim('"')).Distinct().ToArray();

    /// <summary>
    /// Counts matching lines, not occurrences, splitting on \n.
    /// </summary>
    public int LogCount(string part) => Log.ToString().Split('\n').Count(l => l.Contains(part));

    public void Dispose()
    {
        Console.SetOut(_console);
        if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
    }
}
