/*
 * Drives the plug-in end to end: each test builds a World, adds Plugin, advances EngineLoop by
 * single frames or by seconds, then checks what was drawn, what the console log holds and what the
 * toggles file says. Objects are placed relative to the local player at (40, 0, 100), so each
 * expected distance label is the straight-line distance rounded to whole metres.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ChestFinder.Tests;

// One test a job of shared/GAPS.md, each through Plugin on a GameObject and the engine loop.
public class JobTests
{
    private const string Chest = "ChestFinder_ChestIcon";

    [Fact]
    public void Load_logs_and_adds_the_overlay_that_loads_the_toggles()
    {
        // The toggles file exists before the plug-in loads, so Pets being off proves the overlay
        // read the file when it was added to the host.
        using var w = new World("pets=0\n");
        var host = new GameObject("BepInEx_Manager");
        host.AddComponent<Plugin>();

        Assert.Contains("ChestFinder v1.3.0 carregado. F6: toque liga/desliga, segurar abre o painel.", w.Log.ToString());
        Assert.Same(host, Object.FindObjectsByType<ChestFinderOverlay>(FindObjectsSortMode.None).Single().gameObject);
        Assert.False(IconToggles.Get(IconKind.Pets));
    }

    [Fact]
    public void Scan_runs_only_in_an_initialized_overworld_inside_the_cave_within_range()
    {
        using var w = new World();
        w.Chest("Treasure_Chest", 40f, 125f, Rarity.Rare); // 25 m
        w.Game.IsInitialized = false;
        w.Start();
        EngineLoop.Frame(); // scans at once, then every 0.25 s
        w.Game.IsInitialized = true;
        // Initialized only now, 0.2 s stays short of the next 0.25 s scan, so the marker appears
        // only once the extra frame below reaches it.
        w.Frames(0.2f);
        Assert.Empty(w.Drawn(Chest));
        EngineLoop.Frame();
        Assert.Single(w.Drawn(Chest));

        w.Player.PlayerStats.CompassRange.Value = 2f; // 20 m
        w.Frames(0.3f);
        Assert.Empty(w.Drawn(Chest));

        w.Player.PlayerStats.CompassRange.Value = 3f;
        w.Game.SceneType = (GameSceneType)1;
        w.Frames(0.3f);
        Assert.Empty(w.Drawn(Chest));

        w.Game.SceneType = GameSceneType.Overworld;
        w.Player.transform.position = new Vector3(70.5f, 0f, 118f);
        w.Frames(0.3f);
        Assert.Empty(w.Drawn(Chest));
    }

    [Fact]
    public void Chest_markers_show_the_nearest_first_bigger_with_rarity_colour_and_badge()
    {
        using var w = new World();
        w.Items.Carriables.Add(new ChestDataSO { ID = "CHEST_UPGRADE_EPIC", Rarity = Rarity.Epic });
        // This chest has no ChestDataSO, so its rarity comes from SyncCarriableID matching the
        // Items.Carriables entry, and the upgrade id makes it a Tomes chest.
        w.Chest("Chest", 36f, 112f, null).SyncCarriableID = "CHEST_UPGRADE_EPIC";
        w.Chest("Treasure_Chest_A", 42f, 108f, Rarity.Rare);
        w.Start();
        w.Frames(0.3f);

        // Near chest (42, 108): √(4 + 64) ≈ 8.2 m, drawn 66 px wide at full alpha; far chest (36,
        // 112): √(16 + 144) ≈ 12.6 m, drawn 44 px wide at alpha 0.8.
        var icons = w.Drawn(Chest).ToArray();
        Assert.Equal(2, icons.Length);
        var near = icons.Single(d => d.Rect.width == 66f);
        var far = icons.Single(d => d.Rect.width == 44f);
        Assert.Same(ChestIcons.Get(Rarity.Rare, ChestKind.Items), near.Texture);
        Assert.Equal(1f, near.Color.a);
        Assert.Same(ChestIcons.Get(Rarity.Epic, ChestKind.Tomes), far.Texture);
        Assert.Equal(0.8f, far.Color.a);
        // The distance label takes the chest's rarity metal colour, and WithAlpha sets the label's
        // alpha to 1 so that only the colour is compared.
        Assert.Equal(ChestIcons.MetalColor(Rarity.Rare), WithAlpha(w.Text("8m").Single().Color, 1f));
        Assert.True(w.Shows("13m"));
    }

    [Fact]
    public void Rescue_pets_get_a_marker_with_their_distance()
    {
        using var w = new World();
        // (38, 0, 106) is √(4 + 36) ≈ 6.3 m away, hence the "6m" label in the pet colour.
        w.At<RescuePet>("Pet", 38f, 0f, 106f);
        w.Start();
        w.Frames(0.3f);

        Assert.Single(w.Drawn("ChestFinder_Pet"));
        Assert.Equal(Plugin.PetColor, WithAlpha(w.Text("6m").Single().Color, 1f));
    }

    [Fact]
    public void Lore_logs_get_a_marker_only_while_uncollected()
    {
        using var w = new World();
        w.At<CollectableLoreLog>("Log", 44f, 0f, 110f);
        // Any collector, here the local player, marks a log as taken, so only the one at (44,
        // 110), √116 ≈ 10.8 m, gets a marker.
        w.At<CollectableLoreLog>("Taken", 38f, 0f, 104f).Network_collector = w.Player;
        w.Start();
        w.Frames(0.3f);

        Assert.Single(w.Drawn("ChestFinder_Note"));
        Assert.Equal(new[] { "11m", "Entrance 57m" }, w.Texts);
    }

    [Fact]
    public void Dropped_weapons_show_their_shape_rarity_colour_and_rarity_word()
    {
        using var w = new World();
        w.Dropped(w.Weapon(Rarity.Legendary, WeaponDataSO.WeaponType.Pickaxe), 39f, 104f);
        w.Start();
        w.Frames(0.3f);

        // Matching the texture plus a nonzero red channel picks the coloured icon and leaves out
        // the black copy drawn with the same texture.
        var icon = Assert.Single(EngineLoop.Drawn, d => d.Texture == MarkerIcons.Weapon(WeaponLook.Pickaxe, Rarity.Legendary) && d.Color.r > 0f);
        var word = w.Text("Legendary").Single();
        // The rarity word's bottom must lie within 1 px of the icon's top, so the word sits
        // directly above the icon; (39, 104) is √17 ≈ 4.1 m away.
        Assert.InRange(icon.Rect.y - word.Rect.yMax, -1f, 1f);
        Assert.Equal(ChestIcons.MetalColor(Rarity.Legendary), WithAlpha(word.Color, 1f));
        Assert.True(w.Shows("4m"));
    }

    [Fact]
    public void Party_cards_show_class_name_distance_health_and_weapon_in_hand()
    {
        using var w = new World();
        var bow = w.Weapon(Rarity.Rare, WeaponDataSO.WeaponType.Ranged);
        // Ana at (45, 120) is √425 ≈ 20.6 m away, so her card reads "21m" and shows health as
        // current/max, 45/150.
        var other = w.NewPlayer("Ana", 45f, 120f, hp: 45f, max: 150f);
        other.playerClass = (PlayerClass)3;
        // The weapon in hand is looked up by EquippedItemID, which w.Weapon has registered with
        // the ItemManager.
        other.PlayerEquipment = new PlayerEquipment { EquippedItemID = bow.ID };
        w.Start();
        w.Frames(0.3f);

        Assert.Equal(new[] { "Ana", "21m", "45/150", "Entrance 57m" }, w.Texts);
        Assert.Contains(EngineLoop.Drawn, d => d.Texture == MarkerIcons.Class((PlayerClass)3));
        Assert.Contains(EngineLoop.Drawn, d => d.Texture == MarkerIcons.Weapon(WeaponLook.Ranged, Rarity.Rare));
        // There is a single plate because the local player gets no card of its own.
        Assert.Single(w.Drawn("ChestFinder_UiPlate"));
    }

    [Fact]
    public void Cave_entrance_marker_uses_the_hud_sprite_and_its_distance()
    {
        using var w = new World();
        var art = new Texture2D(8, 8, TextureFormat.RGBA32, false) { name = "CaveEntry" };
        w.At<Hud>("Hud", 0f, 0f, 0f).HudCompass = new HudCompass
        {
            compassSO = new CompassSO { CaveEntrySprite = Sprite.Create(art, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f)) },
        };
        w.Start();
        w.Frames(0.3f);

        var icon = w.Drawn("CaveEntry").Single();
        var label = w.Text("Entrance 57m").Single();
        Assert.Equal(32f, icon.Rect.width);
        Assert.InRange(label.Rect.y - icon.Rect.yMax, 0f, 1f);
    }

    [Fact]
    public void F6_tap_turns_the_markers_off_and_on_with_a_notice()
    {
        using var w = new World();
        w.Chest("Treasure_Chest", 42f, 108f, Rarity.Rare);
        w.Start();
        w.Frames(0.3f);

        // A tap hides the chest at once, shows the "Icons off" notice and logs the change exactly
        // once.
        w.Tap(KeyCode.F6);
        Assert.Empty(w.Drawn(Chest));
        Assert.True(w.Shows("Icons off"));
        Assert.Equal(1, w.LogCount("ChestFinder: desligado"));

        w.Tap(KeyCode.F6);
        Assert.Single(w.Drawn(Chest));
        Assert.True(w.Shows("Icons on"));
        w.Frames(2.6f);
        Assert.False(w.Shows("Icons on"));
    }

    [Fact]
    public void F6_hold_opens_the_panel_whose_rows_toggle_and_Escape_closes_it()
    {
        using var w = new World();
        w.Start();
        w.HoldF6();

        Assert.Equal(InputManager.InputState.Paused, w.InputManager.CurrentInputState);
        Assert.Equal(new[] { "Icons", "F6", "Chests", "Cave entrance", "Players", "Pets", "Lore logs", "Dropped weapons", "All", "None", "Close" }, w.Texts);
        w.Click("Pets");
        Assert.False(IconToggles.Get(IconKind.Pets));
        // Each click saves at once: one key=value line per kind, in panel order, with 1 for on and
        // 0 for off.
        Assert.Equal("baus=1\nentrada=1\njogadores=1\npets=0\nlore=1\narmas=1\n", File.ReadAllText(w.TogglesFile));
        w.Click("None");
        Assert.DoesNotContain("=1", File.ReadAllText(w.TogglesFile));

        // Escape closes the panel, and input returns to Gameplay with the cursor hidden, as World
        // set it.
        w.Tap(KeyCode.Escape);
        Assert.Empty(w.Texts);
        Assert.Equal(InputManager.InputState.Gameplay, w.InputManager.CurrentInputState);
        Assert.False(Cursor.visible);
    }

    [Fact]
    public void Toggles_file_hides_kinds_from_scan_and_drawing_and_is_rewritten_on_change()
    {
        using var w = new World("baus=0\nentrada=0\njogadores=0\npets=0\nlore=0\narmas=0\n");
        w.Chest("Treasure_Chest", 42f, 108f, Rarity.Rare);
        w.At<RescuePet>("Pet", 38f, 0f, 106f);
        w.At<CollectableLoreLog>("Log", 44f, 0f, 110f);
        w.Dropped(w.Weapon(Rarity.Rare), 39f, 104f);
        w.NewPlayer("Ana", 45f, 120f);
        w.Start();
        w.Frames(1f);

        Assert.Empty(EngineLoop.Drawn);
        Assert.Equal(0, w.LogCount("ChestFinder diag")); // chests not scanned
        // The toggle rewrites the whole file at once and leaves no .tmp file behind; the pet shows
        // again after the next scan.
        IconToggles.Toggle(IconKind.Pets);
        Assert.Equal("baus=0\nentrada=0\njogadores=0\npets=1\nlore=0\narmas=0\n", File.ReadAllText(w.TogglesFile));
        Assert.False(File.Exists(w.TogglesFile + ".tmp"));
        w.Frames(0.6f);
        Assert.Single(w.Drawn("ChestFinder_Pet"));
    }

    [Fact]
    public void New_scene_turns_markers_back_on_and_closes_the_panel()
    {
        using var w = new World();
        w.Chest("Treasure_Chest", 42f, 108f, Rarity.Rare);
        w.Start();
        w.Frames(0.3f);
        w.Tap(KeyCode.F6);
        SceneManager.LoadScene("Overworld_2");
        w.Frames(0.3f);
        Assert.Single(w.Drawn(Chest));
        Assert.Equal(1, w.LogCount("novo mapa, ícones religados"));

        w.HoldF6();
        // Loading a scene while the panel is open closes the panel within one frame and gives
        // input back to Gameplay.
        SceneManager.LoadScene("Overworld_3");
        EngineLoop.Frame();
        Assert.DoesNotContain("Icons", w.Texts);
        Assert.Equal(InputManager.InputState.Gameplay, w.InputManager.CurrentInputState);
    }

    [Fact]
    public void Diagnostics_log_at_most_every_5_s_and_only_on_change()
    {
        using var w = new World();
        w.Chest("Treasure_Chest", 42f, 108f, Rarity.Rare);
        w.Start();
        w.Frames(1f);
        Assert.Equal(1, w.LogCount("ChestFinder diag: mapa=Main baus_no_mapa=1 fechados=1 no_alcance=1"));

        // At about 1 s there is one line, and it is still one at about 4 s despite this new chest;
        // at about 6 s the new count is logged, and six quiet seconds add nothing.
        w.Chest("Treasure_Chest", 44f, 108f, Rarity.Rare);
        w.Frames(3f);
        Assert.Equal(1, w.LogCount("ChestFinder diag"));
        w.Frames(2f);
        Assert.Equal(1, w.LogCount("baus_no_mapa=2"));
        w.Frames(6f);
        Assert.Equal(2, w.LogCount("ChestFinder diag"));
    }

    [Fact]
    public void Texts_follow_the_language_and_the_rarity_words_are_refetched()
    {
        using var w = new World();
        w.Dropped(w.Weapon(Rarity.Epic), 39f, 104f);
        w.Start();
        w.Frames(0.6f);
        Assert.True(w.Shows("Entrance 57m"));
        Assert.True(w.Shows("Epic"));

        Application.systemLanguage = SystemLanguage.Portuguese;
        w.Frames(0.6f);
        Assert.True(w.Shows("Entrada 57m"));
        Assert.True(w.Shows("Épico"));
    }

    [Fact]
    public void A_failing_refresh_is_logged_and_hides_markers_until_a_good_one()
    {
        using var w = new World();
        w.Chest("Treasure_Chest", 42f, 108f, Rarity.Rare);
        w.Start();
        w.Frames(0.3f);
        var range = w.Player.PlayerStats.CompassRange;
        // A null CompassRange makes the refresh throw; the exception is logged and nothing is
        // drawn until the range is restored.
        w.Player.PlayerStats.CompassRange = null!;
        w.Frames(0.3f);

        Assert.Contains("ChestFinder: System.NullReferenceException", w.Log.ToString());
        Assert.Empty(EngineLoop.Drawn);
        w.Player.PlayerStats.CompassRange = range;
        w.Frames(0.3f);
        Assert.Single(w.Drawn(Chest));
    }

    /// <summary>
    /// Fixes alpha so that label colours compare by red, green and blue only, whatever fade they
    /// were drawn with.
    /// </summary>
    internal static Color WithAlpha(Color c, float a) => new(c.r, c.g, c.b, a);
}
