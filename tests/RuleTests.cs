/*
 * Checks the edge cases the job tests rest on: when markers must not show, chest classification
 * and filtering, the six-weapon cap, card limits, clamping the entrance marker to the screen edge,
 * toggles file parsing and the panel's key and input-state handling.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ChestFinder.Tests;

// The rules, branches and error paths the jobs rest on.
public class RuleTests
{
    private const string Chest = "ChestFinder_ChestIcon";

    [Fact]
    public void No_markers_without_manager_local_player_or_stats_or_while_the_cursor_shows()
    {
        using var w = new World();
        w.Chest("Treasure_Chest", 42f, 108f, Rarity.Rare);
        w.Start();
        w.Frames(0.3f);
        Assert.Single(w.Drawn(Chest));

        // Cursor visibility hides markers within one frame, while each missing object below is
        // given 0.3 s, past one 0.25 s scan.
        Cursor.visible = true;
        EngineLoop.Frame();
        Assert.Empty(w.Drawn(Chest));
        Cursor.visible = false;

        var stats = w.Player.PlayerStats;
        w.Player.PlayerStats = null!;
        w.Frames(0.3f);
        Assert.Empty(w.Drawn(Chest));
        w.Player.PlayerStats = stats;

        w.Game.LocalPlayer = null!;
        w.Frames(0.3f);
        Assert.Empty(w.Drawn(Chest));
        w.Game.LocalPlayer = w.Player;

        GameManager.Instance = null!;
        w.Frames(0.3f);
        Assert.Empty(w.Drawn(Chest));
    }

    [Fact]
    public void Chests_at_the_range_edge_opened_or_inactive_are_skipped_and_no_data_gives_the_unknown_colour()
    {
        using var w = new World();
        w.Chest("Treasure_Chest", 40f, 130f, Rarity.Rare); // exactly 30 m
        w.Chest("Treasure_Chest", 41f, 104f, Rarity.Rare).isOpened = true;
        w.Chest("Treasure_Chest", 39f, 104f, Rarity.Rare).enabled = false;
        // This chest is 29.9 m away, so it shows and rounds to "30m"; its id matches no registered
        // carriable, which leaves no rarity and gives the unknown colour.
        w.Chest("Treasure_Chest", 40f, 129.9f, null).SyncCarriableID = "NOT_REGISTERED";
        w.Start();
        w.Frames(0.3f);

        var icon = w.Drawn(Chest).Single();
        Assert.Same(ChestIcons.Get(null, ChestKind.Items), icon.Texture);
        Assert.Equal(ChestIcons.MetalColor(null), JobTests.WithAlpha(w.Text("30m").Single().Color, 1f));
        // All four chests are counted, two remain once the opened and the inactive ones are
        // dropped, and one is in range because exactly 30 m is out.
        Assert.Equal(1, w.LogCount("baus_no_mapa=4 fechados=2 no_alcance=1"));
    }

    [Fact]
    public void Chest_kind_comes_from_the_name_or_the_carriable_id_upgrade_first()
    {
        using var w = new World();
        ChestKind Kind(string name, string? id)
        {
            var chest = w.Chest(name, 0f, 0f, null);
            chest.SyncCarriableID = id!;
            return ChestIcons.KindOf(chest);
        }

        // Case and a "(Clone)" suffix don't matter, and an upgrade id wins over a treasure-chest
        // name.
        Assert.Equal(ChestKind.Tomes, Kind("Chest_upgrade(Clone)", null));
        Assert.Equal(ChestKind.Tomes, Kind("Treasure_Chest", "chest_Upgrade_rare"));
        Assert.Equal(ChestKind.Items, Kind("treasure_chest(Clone)", "CHEST_RARE"));
        Assert.Equal(ChestKind.Unknown, Kind("Crate", null));
    }

    [Fact]
    public void Only_the_six_nearest_ground_weapons_show_and_held_or_non_weapons_are_skipped()
    {
        using var w = new World();
        // Eight rare weapons sit at 2 to 9 m, the first found only by SyncItemID; the held weapon
        // and the bread, both at 1 m, must be skipped or they would take two of the six places.
        for (int i = 0; i < 8; i++) w.Dropped(w.Weapon(Rarity.Rare), 40f, 102f + i, byId: i == 0);
        w.Dropped(w.Weapon(Rarity.Common), 40f, 101f).SyncPlayerID = 2;
        var bread = new ItemDataSO { ID = "bread" };
        w.Items.Items.Add(bread);
        w.Dropped(bread, 41f, 100f);
        w.Start();
        w.Frames(0.3f);

        Assert.Equal(6, w.Text("Rare").Count());
        Assert.Equal(new[] { "2m", "3m", "4m", "5m", "6m", "7m" }, w.Texts.Where(t => t.Length == 2).Order());
    }

    [Fact]
    public void Party_cards_cut_long_names_show_down_players_empty_and_skip_players_without_stats()
    {
        using var w = new World();
        w.NewPlayer("Bartholomew Brave", 45f, 120f).PlayerStats.isDead = true;
        w.NewPlayer("Fourteen_chars", 35f, 120f);
        w.NewPlayer("Ghost", 40f, 110f).PlayerStats = null!;
        w.Start();
        w.Frames(0.3f);

        Assert.Equal(2, w.Drawn("ChestFinder_UiPlate").Count());
        // Names over 14 characters keep 13 and gain an ellipsis, while "Fourteen_chars", exactly
        // 14, stays whole; a dead player's name takes the HpLow colour.
        Assert.Equal(Ui.HpLow, w.Text("Bartholomew B…").Single().Color);
        Assert.True(w.Shows("down"));
        Assert.True(w.Shows("Fourteen_chars"));
        // The player without stats gets no card, and of the two cards only the living player's bar
        // has a fill.
        Assert.Single(w.Drawn("ChestFinder_UiBarFill"));
    }

    [Fact]
    public void Entrance_is_held_to_the_screen_edge_and_hidden_outside_the_cave()
    {
        using var w = new World();
        var camera = CameraManager.Instance.MainCamera;
        w.Start();
        camera.transform.position = new Vector3(40f, 1.6f, 160f); // the entrance is behind
        w.Frames(0.3f);
        var behind = w.Drawn("UnityWhite").Single();
        // With the entrance behind the camera, the marker is pinned to the bottom: its y is
        // Screen.height less 32 and 16.
        Assert.Equal(Screen.height - 32f - 16f, behind.Rect.y);

        camera.transform.position = new Vector3(200f, 1.6f, 100f); // far off to the left
        EngineLoop.Frame();
        // Far off to one side, the marker is pinned to the left edge at x = 32 - 16.
        Assert.Equal(32f - 16f, w.Drawn("UnityWhite").Single().Rect.x);

        w.Player.transform.position = new Vector3(75f, 0f, 140f);
        w.Frames(0.3f);
        Assert.Empty(w.Drawn("UnityWhite"));
    }

    [Fact]
    public void Toggles_file_reads_1_and_true_as_on_skips_bad_lines_and_a_save_reloads_every_kind()
    {
        using var w = new World("baus=TRUE\nentrada=0\njunk\n=0\nxyz=0\n pets = 1 \nlore=yes\n");
        IconToggles.Load();
        // Baus TRUE is on (case ignored), entrada 0 is off, jogadores is missing and so stays on,
        // " pets = 1 " is trimmed to on, lore "yes" is off and armas is missing so on; the junk,
        // keyless and unknown lines change nothing.
        Assert.Equal(new[] { true, false, true, true, false, true }, Kinds().Select(IconToggles.Get));

        IconToggles.SetAll(false);
        IconToggles.Toggle(IconKind.Weapons);
        World.ForgetToggles();
        IconToggles.Load();
        // Only Weapons is on after forgetting and reloading, so the save wrote every kind;
        // otherwise the missing kinds would read as on.
        Assert.Equal(new[] { false, false, false, false, false, true }, Kinds().Select(IconToggles.Get));
    }

    [Fact]
    public void Panel_ignores_an_early_Escape_and_a_tap_only_closes_it()
    {
        using var w = new World();
        w.Chest("Treasure_Chest", 42f, 108f, Rarity.Rare);
        w.Start();
        EngineLoop.Press(KeyCode.F6);
        w.Frames(0.6f);
        EngineLoop.Press(KeyCode.Escape);
        EngineLoop.Release(KeyCode.F6);
        // Escape pressed while F6 is still down, in the frame the hold ends, does not close the
        // panel.
        EngineLoop.Frame();
        Assert.True(w.Shows("Icons"));

        EngineLoop.Release(KeyCode.Escape);
        // With the panel open, an F6 tap only closes it: no off log is written, and the chest
        // still draws.
        w.Tap(KeyCode.F6);
        Assert.False(w.Shows("Icons"));
        Assert.Equal(0, w.LogCount("desligado"));
        w.Frames(0.3f);
        Assert.Single(w.Drawn(Chest));
    }

    [Fact]
    public void Panel_closing_gives_Menu_to_a_dead_player_and_follows_the_game_leaving_Paused()
    {
        using var w = new World();
        w.Start();
        w.HoldF6();
        w.Click("None");
        w.Click("All");
        Assert.All(Kinds(), k => Assert.True(IconToggles.Get(k)));
        w.Player.PlayerStats.isDead = true;
        // Closing with the local player dead leaves input in Menu with the cursor shown, not in
        // Gameplay.
        w.Click("Close");
        Assert.Equal(InputManager.InputState.Menu, w.InputManager.CurrentInputState);
        Assert.True(Cursor.visible);

        w.Player.PlayerStats.isDead = false;
        w.HoldF6();
        // The game moving from Paused to Menu closes the panel, and the Menu state is kept rather
        // than overwritten.
        w.InputManager.SetState(InputManager.InputState.Menu, setCursor: true);
        EngineLoop.Frame();
        Assert.Empty(w.Texts);
        Assert.Equal(InputManager.InputState.Menu, w.InputManager.CurrentInputState);
    }

    [Fact]
    public void Panel_and_notice_texts_change_with_the_language()
    {
        using var w = new World();
        w.Start();
        w.HoldF6();
        Application.systemLanguage = SystemLanguage.Portuguese;
        EngineLoop.Frame();
        Assert.Equal(new[] { "Ícones", "F6", "Baús", "Entrada da caverna", "Jogadores", "Pets", "Registros de lore", "Armas no chão", "Tudo", "Nada", "Fechar" }, w.Texts);

        w.Tap(KeyCode.F6);
        w.Tap(KeyCode.F6);
        Assert.True(w.Shows("Ícones desligados"));
    }

    private static IconKind[] Kinds() => (IconKind[])System.Enum.GetValues(typeof(IconKind));
}
