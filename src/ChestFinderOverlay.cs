/*
 * Draws world-space markers over the game view for nearby closed chests, pets, uncollected lore
 * notes, loose weapons, party members and the cave entrance, and hosts an icon panel opened by
 * holding the toggle key. Update handles the key, resets state on scene change and, every
 * RefreshInterval of unscaled time, runs Refresh, which rebuilds the target lists from scene
 * objects and the local player's compass range. OnGUI only reads those lists and cached fields
 * (_active, _insideCave, _currentRange, _entranceDistance) and projects each target to screen
 * space. World markers need a Repaint event, the overlay switched on, no open panel and a hidden
 * cursor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ChestFinder
{
    internal class ChestFinderOverlay : MonoBehaviour
    {
        /// <summary>
        /// Snapshot of one chest at refresh time; Rarity stays null when no chest data can be
        /// found, and ChestIcons takes that null as is.
        /// </summary>
        private struct ChestTarget
        {
            public Vector3 Position;
            public float Distance;
            public Rarity? Rarity;
            public ChestKind Kind;
        }

        /// <summary>
        /// Shared by pets, lore notes and weapons; only weapons set TopLabel, and OnGUI draws the
        /// extra label only when it is not null.
        /// </summary>
        private struct PickupTarget
        {
            public Vector3 Position;
            public float Distance;
            public Texture2D Icon;
            public Color TextColor;
            public string TopLabel;
        }

        /// <summary>
        /// Keeps the controller itself because the card's position and distance are read live in
        /// DrawPlayerCard, while health, name and icons are frozen at the last refresh.
        /// </summary>
        private struct PlayerTarget
        {
            public FirstPersonController Player;
            public Texture2D ClassIcon;
            public Texture2D WeaponIcon;
            public string Name;
            public string Health;
            public float Fill;
            public bool Dead;
        }

        /// <summary>
        /// Compass range is scaled by this and Plugin.RangeMultiplier to give the marker range in
        /// metres.
        /// </summary>
        private const float CompassBaseDistance = 10f;
        /// <summary>
        /// The player counts as inside the cave while their x position is at or below this value.
        /// </summary>
        private const float InsideCaveMaxX = 70f;

        /// <summary>
        /// Fixed world point used both for the entrance distance and for the edge-clamped entrance
        /// marker.
        /// </summary>
        private static readonly Vector3 CaveEntrancePosition = new Vector3(66.76f, 8.5f, 149.64f);

        // Varredura de ícones: a cada 0,25 s; coletáveis a cada segundo ciclo (~0,5 s).
        private const float RefreshInterval = 0.25f;
        private const float ChestIconHeight = 0.9f; // metros acima do ponto do baú
        private const float PickupIconHeight = 0.8f;
        private const float PlayerCardHeight = 2.2f; // acima da cabeça do jogador

        /// <summary>
        /// Rebuilt by the refresh methods and read only by OnGUI; _chests is kept sorted nearest
        /// first so index 0 is the nearest chest.
        /// </summary>
        private readonly List<ChestTarget> _chests = new List<ChestTarget>();
        private readonly List<PickupTarget> _pickups = new List<PickupTarget>();
        private readonly List<PlayerTarget> _players = new List<PlayerTarget>();
        /// <summary>
        /// Scratch list reused on each pickup refresh, so all weapons can be sorted before only the
        /// nearest few go into _pickups.
        /// </summary>
        private readonly List<PickupTarget> _weaponBuffer = new List<PickupTarget>();
        private readonly IconPanel _panel = new IconPanel();
        /// <summary>
        /// Counts down in unscaled seconds; Update runs Refresh when it reaches zero and resets it
        /// to RefreshInterval.
        /// </summary>
        private float _refreshTimer;
        /// <summary>
        /// Flips on each in-cave refresh, so pickups are rescanned every second pass and keep their
        /// old list in between.
        /// </summary>
        private bool _slowTurn;

        /// <summary>
        /// User on/off state for the world markers; forced back on when the scene changes or the
        /// panel is opened by a hold.
        /// </summary>
        private bool _visible = true;
        private FirstPersonController _player;
        private float _currentRange;
        private float _entranceDistance;
        /// <summary>
        /// Cleared at the start of each Refresh and on any exception, and set only once a local
        /// player with stats is found in the overworld.
        /// </summary>
        private bool _active;
        private bool _insideCave;

        private Sprite _entranceSprite;
        /// <summary>
        /// Reset when leaving the overworld, so the compass sprite is looked up again on the next
        /// overworld refresh.
        /// </summary>
        private bool _spritesResolved;
        private GUIStyle _noticeStyle;
        /// <summary>
        /// Unscaled time until which OnGUI keeps drawing the on/off banner.
        /// </summary>
        private float _toggleNoticeUntil;
        private string _lastScene;
        /// <summary>
        /// _keyDownAt marks when the toggle key went down; _holdHandled stops the later key release
        /// from also toggling once a hold has opened the panel.
        /// </summary>
        private float _keyDownAt;
        private bool _holdHandled;

        /// <summary>
        /// Loads the per-kind icon switches before any refresh reads them through IconToggles.Get.
        /// </summary>
        private void Awake()
        {
            IconToggles.Load();
        }

        /// <summary>
        /// Key handling and the panel update run every frame; only the scene scan is throttled.
        /// </summary>
        private void Update()
        {
            HandleToggleKey();
            _panel.Update();

            var scene = SceneManager.GetActiveScene().name;
            // A scene change switches markers back on and closes the panel, logging only when they
            // had been off.
            if (scene != _lastScene)
            {
                _lastScene = scene;
                if (!_visible) Plugin.Log.LogInfo("ChestFinder: novo mapa, ícones religados.");
                _visible = true;
                _panel.Close();
            }

            // Unscaled time keeps the refresh running while the game's time scale is zero.
            _refreshTimer -= Time.unscaledDeltaTime;
            if (_refreshTimer > 0f) return;
            _refreshTimer = RefreshInterval;

            // An exception leaves _active false, so OnGUI stops drawing world markers until a
            // later refresh succeeds; the timer is already reset, so it retries one interval
            // later.
            try
            {
                Refresh();
            }
            catch (System.Exception ex)
            {
                _active = false;
                Plugin.Log.LogError("ChestFinder: " + ex);
            }
        }

        /// <summary>
        /// A press and release shorter than Plugin.HoldToOpenPanel toggles the markers, or closes
        /// the panel if it is open; holding for that long opens the panel once while the key is
        /// still down.
        /// </summary>
        private void HandleToggleKey()
        {
            if (Input.GetKeyDown(Plugin.ToggleKey)) { _keyDownAt = Time.unscaledTime; _holdHandled = false; }

            // Fires once per press because _holdHandled is set here and cleared only on the next
            // key down.
            if (!_holdHandled && Input.GetKey(Plugin.ToggleKey) && Time.unscaledTime - _keyDownAt >= Plugin.HoldToOpenPanel)
            {
                _holdHandled = true;
                if (!_panel.IsOpen)
                {
                    _panel.Open();
                    _visible = true;
                }
            }

            // A release after a handled hold does nothing, so opening the panel does not also flip
            // visibility.
            if (!Input.GetKeyUp(Plugin.ToggleKey) || _holdHandled) return;

            if (_panel.IsOpen) _panel.Close();
            else
            {
                _visible = !_visible;
                _toggleNoticeUntil = Time.unscaledTime + 2.5f;
                Plugin.Log.LogInfo("ChestFinder: " + (_visible ? "ligado" : "desligado"));
            }
        }

        /// <summary>
        /// Rebuilds all targets for this pass; any early return leaves _active false, which hides
        /// world markers in OnGUI.
        /// </summary>
        private void Refresh()
        {
            _active = false;

            var gm = GameManager.Instance;
            // Outside an initialised overworld all lists are emptied and sprites are resolved
            // again on return.
            if (gm == null || !gm.IsInitialized || gm.SceneType != GameSceneType.Overworld)
            {
                _spritesResolved = false;
                ClearTargets();
                return;
            }

            _player = gm.LocalPlayer;
            if (_player == null || _player.PlayerStats == null)
            {
                ClearTargets();
                return;
            }

            var playerPos = _player.transform.position;
            _insideCave = playerPos.x <= InsideCaveMaxX;
            // For example, a compass range of 1.5 and a multiplier of 2 give 10 × 1.5 × 2 = 30 m.
            _currentRange = CompassBaseDistance * _player.PlayerStats.CompassRange.Value * Plugin.RangeMultiplier;
            _entranceDistance = Vector3.Distance(playerPos, CaveEntrancePosition);
            _active = true;

            // Resolved once per overworld stay; ResolveSprites sets the flag even when no sprite
            // is found.
            if (!_spritesResolved) ResolveSprites();

            // Party cards are refreshed in and out of the cave; chests and pickups only inside.
            RefreshPlayers(playerPos);

            // Fora da caverna: ícones de baú e de coletáveis só dentro do bioma.
            if (!_insideCave)
            {
                _chests.Clear();
                _pickups.Clear();
                return;
            }

            RefreshChests(playerPos);

            // Chests refresh every pass, about every 0.25 s, and pickups on alternate passes,
            // about every 0.5 s.
            _slowTurn = !_slowTurn;
            if (_slowTurn) RefreshPickups(playerPos);
        }

        private void ClearTargets()
        {
            _chests.Clear();
            _pickups.Clear();
            _players.Clear();
        }

        /// <summary>
        /// Fills _chests with closed, active chests closer than _currentRange, sorted by distance,
        /// then passes the counts to the diagnostics log.
        /// </summary>
        private void RefreshChests(Vector3 playerPos)
        {
            _chests.Clear();
            if (!IconToggles.Get(IconKind.Chests)) return;
            // total counts every object found, including null, inactive and opened ones; closed
            // counts those that pass the filter.
            int total = 0, closed = 0;
            float nearestAny = float.MaxValue;

            foreach (var chest in Object.FindObjectsByType<TreasureChest>(FindObjectsSortMode.None))
            {
                total++;
                if (chest == null || !chest.isActiveAndEnabled || chest.isOpened) continue;
                closed++;

                var worldPos = chest.transform.position;
                var distance = Vector3.Distance(playerPos, worldPos);
                // Tracked before the range check, so the log can show how far the nearest closed
                // chest is even when none is in range.
                nearestAny = Mathf.Min(nearestAny, distance);
                if (distance >= _currentRange) continue;

                _chests.Add(new ChestTarget
                {
                    Position = worldPos + Vector3.up * ChestIconHeight,
                    Distance = distance,
                    Rarity = GetRarity(chest),
                    Kind = ChestIcons.KindOf(chest),
                });
            }

            // Ascending order makes index 0 the nearest; OnGUI relies on that to enlarge it and to
            // draw it last.
            _chests.Sort((a, b) => a.Distance.CompareTo(b.Distance));
            // Runs only when the chest toggle is on, because the method returns earlier otherwise.
            LogDiagnostics(total, closed, nearestAny, playerPos);
        }

        /// <summary>
        /// Builds _pickups in three groups, pets, then lore notes, then weapons; only the weapon
        /// group is sorted and capped.
        /// </summary>
        private void RefreshPickups(Vector3 playerPos)
        {
            _pickups.Clear();

            // Mascotes do resgate.
            if (IconToggles.Get(IconKind.Pets))
            foreach (var pet in Object.FindObjectsByType<RescuePet>(FindObjectsSortMode.None))
            {
                if (pet == null || !pet.isActiveAndEnabled) continue;
                var pos = pet.transform.position;
                var distance = Vector3.Distance(playerPos, pos);
                if (distance >= _currentRange) continue;

                _pickups.Add(new PickupTarget
                {
                    Position = pos + Vector3.up * PickupIconHeight,
                    Distance = distance,
                    Icon = MarkerIcons.Pet(),
                    TextColor = Plugin.PetColor,
                });
            }

            // Notas de lore ainda não coletadas.
            if (IconToggles.Get(IconKind.Lore))
            foreach (var log in Object.FindObjectsByType<CollectableLoreLog>(FindObjectsSortMode.None))
            {
                // A note with a Network_collector set is skipped as already collected.
                if (log == null || !log.isActiveAndEnabled || log.Network_collector != null) continue;
                var pos = log.transform.position;
                var distance = Vector3.Distance(playerPos, pos);
                if (distance >= _currentRange) continue;

                _pickups.Add(new PickupTarget
                {
                    Position = pos + Vector3.up * PickupIconHeight,
                    Distance = distance,
                    Icon = MarkerIcons.Note(),
                    TextColor = Plugin.LoreColor,
                });
            }

            // Armas no chão: só as 6 mais próximas.
            if (!IconToggles.Get(IconKind.Weapons)) return;
            _weaponBuffer.Clear();
            foreach (var p in Object.FindObjectsByType<PickableItem>(FindObjectsSortMode.None))
            {
                // Only items whose SyncPlayerID is 0 are kept.
                if (p == null || !p.isActiveAndEnabled || p.SyncPlayerID != 0) continue;
                // Item data falls back to an ItemInfo lookup by SyncItemID when ItemDataSO is
                // null; anything that is not a WeaponDataSO is skipped.
                if (!((p.ItemDataSO ?? ItemInfo.Get(p.SyncItemID)) is WeaponDataSO weapon)) continue;
                var pos = p.transform.position;
                var distance = Vector3.Distance(playerPos, pos);
                if (distance >= _currentRange) continue;
                var rarity = weapon.Rarity;

                _weaponBuffer.Add(new PickupTarget
                {
                    Position = pos + Vector3.up * PickupIconHeight,
                    Distance = distance,
                    Icon = MarkerIcons.Weapon(MarkerIcons.LookOf(weapon), rarity),
                    TextColor = ChestIcons.MetalColor(rarity),
                    TopLabel = ItemInfo.RarityWord(rarity),
                });
            }

            // Sorting before truncation keeps the nearest weapons; with 10 in range and a cap of
            // 6, the 6 closest are appended.
            _weaponBuffer.Sort((a, b) => a.Distance.CompareTo(b.Distance));
            int n = Mathf.Min(_weaponBuffer.Count, Plugin.MaxWeaponIcons);
            for (int i = 0; i < n; i++) _pickups.Add(_weaponBuffer[i]);
        }

        // Companheiros de grupo: carta com classe, nome, vida e arma.
        private void RefreshPlayers(Vector3 playerPos)
        {
            // Iterates FirstPersonController.LocalPlayers, skipping the local player and any entry
            // without stats.
            _players.Clear();
            if (!IconToggles.Get(IconKind.Players)) return;

            foreach (var other in FirstPersonController.LocalPlayers)
            {
                if (other == null || other == _player || !other.isActiveAndEnabled) continue;
                var stats = other.PlayerStats;
                if (stats == null) continue;

                float maxHp = stats.NetworksyncMaxHealth;
                // Current health is floored at 0 so the text and fill never go negative.
                float hp = Mathf.Max(0f, stats.GetCurrentHealth());
                bool down = stats.isDead;

                // For example, hp 37.6 and max 100 give Health "38/100" and Fill 0.376; a max of 0
                // gives Fill 0, and a dead player shows Plugin.DownLabel.
                _players.Add(new PlayerTarget
                {
                    Player = other,
                    ClassIcon = MarkerIcons.Class(other.playerClass),
                    WeaponIcon = WeaponInHand(other),
                    Name = ShortName(other.playerName),
                    Health = down ? Plugin.DownLabel : Mathf.RoundToInt(hp) + "/" + Mathf.RoundToInt(maxHp),
                    Fill = maxHp > 0 ? hp / maxHp : 0f,
                    Dead = down,
                });
            }
        }

        /// <summary>
        /// Names longer than this are cut to this length, ellipsis included.
        /// </summary>
        private const int MaxNameLength = 14;
        /// <summary>
        /// Static cache of cut names shared by all instances; cleared once it grows past 32
        /// entries.
        /// </summary>
        private static readonly Dictionary<string, string> ShortNames
            = new Dictionary<string, string>();
        /// <summary>
        /// Last logged diagnostics signature and the earliest time the next log may be written.
        /// </summary>
        private string _lastDiag;
        private float _nextDiagTime;

        // Nome comprido aparado com reticências; cache estático para não recortar
        // de novo a cada varredura.
        private static string ShortName(string name)
        {
            // Null or empty names show as "?"; names that already fit are returned as they are
            // without touching the cache.
            if (string.IsNullOrEmpty(name)) return "?";
            if (name.Length <= MaxNameLength) return name;
            string cut;
            if (ShortNames.TryGetValue(name, out cut)) return cut;
            // A 20-character name keeps its first 13 characters plus "…", so 14 in all.
            cut = name.Substring(0, MaxNameLength - 1) + "…";
            // Wholesale clearing keeps the cache bounded at roughly 33 entries.
            if (ShortNames.Count > 32) ShortNames.Clear();
            ShortNames[name] = cut;
            return cut;
        }

        /// <summary>
        /// Returns the icon of the weapon the player holds, or null when there is no equipment, no
        /// equipped ID or the item is not a WeaponDataSO.
        /// </summary>
        private static Texture2D WeaponInHand(FirstPersonController other)
        {
            var equipment = other.PlayerEquipment;
            if (equipment == null) return null;
            string id = equipment.GetCurrentEquippedItemID();
            if (string.IsNullOrEmpty(id)) return null;
            if (!(ItemInfo.Get(id) is WeaponDataSO weapon)) return null;
            return MarkerIcons.Weapon(MarkerIcons.LookOf(weapon), weapon.Rarity);
        }


        /// <summary>
        /// Logs at most once every 5 seconds, and only when the signature of scene, counts and
        /// camera name differs from the last one logged.
        /// </summary>
        private void LogDiagnostics(int total, int closed, float nearestAny, Vector3 playerPos)
        {
            if (Time.unscaledTime < _nextDiagTime) return;

            var cam = GetCamera();
            var signature = $"{SceneManager.GetActiveScene().name}|{total}|{closed}|{_chests.Count}|"
                          + $"{_pickups.Count}|{_players.Count}|{(cam != null ? cam.name : "null")}";
            // An unchanged signature returns without moving the timer, so a change is logged as
            // soon as it appears.
            if (signature == _lastDiag) return;
            _lastDiag = signature;
            _nextDiagTime = Time.unscaledTime + 5f;

            Plugin.Log.LogInfo($"ChestFinder diag: mapa={SceneManager.GetActiveScene().name} "
                + $"baus_no_mapa={total} fechados={closed} no_alcance={_chests.Count} coletaveis={_pickups.Count} "
                + $"jogadores={_players.Count} alcance={_currentRange:0.0}m "
                + $"mais_proximo={(nearestAny < float.MaxValue ? nearestAny.ToString("0.0") + "m" : "-")} "
                + $"jogador=({playerPos.x:0.0},{playerPos.y:0.0},{playerPos.z:0.0}) "
                + $"camera={(cam != null ? cam.name : "NENHUMA")}");
        }

        // Câmera do CameraManager quando ativa; senão Camera.main.
        private static Camera GetCamera()
        {
            if (CameraManager.Instance != null
                && CameraManager.Instance.MainCamera != null
                && CameraManager.Instance.MainCamera.isActiveAndEnabled)
            {
                return CameraManager.Instance.MainCamera;
            }

            return Camera.main;
        }

        /// <summary>
        /// Uses the chest's own data, or looks it up through ItemManager by SyncCarriableID;
        /// returns null when neither gives a ChestDataSO.
        /// </summary>
        private static Rarity? GetRarity(TreasureChest chest)
        {
            var chestData = chest.ChestDataSO;
            if (chestData == null
                && ItemManager.Instance != null
                && !string.IsNullOrEmpty(chest.SyncCarriableID))
            {
                chestData = ItemManager.Instance.GetCarriableDataSoByID(chest.SyncCarriableID)
                    as ChestDataSO;
            }

            if (chestData != null) return chestData.Rarity;
            return null;
        }

        /// <summary>
        /// Takes the cave-entry sprite from the HUD compass and hands it to the panel too; when it
        /// is missing, the entrance is drawn with Texture2D.whiteTexture.
        /// </summary>
        private void ResolveSprites()
        {
            // Set first so a missing sprite logs its warning once per overworld stay instead of
            // every refresh.
            _spritesResolved = true;

            var compass = Hud.Instance != null ? Hud.Instance.HudCompass : null;
            if (compass != null && compass.compassSO != null)
            {
                _entranceSprite = compass.compassSO.CaveEntrySprite;
            }

            _panel.EntranceSprite = _entranceSprite;
            if (_entranceSprite == null)
            {
                Plugin.Log.LogWarning("ChestFinder: icone da entrada da caverna nao encontrado, usando icone simples.");
            }
        }

        /// <summary>
        /// Draws the banner, the panel and the world markers; later draws end up on top, so the
        /// order below sets the layering.
        /// </summary>
        private void OnGUI()
        {
            bool repaint = Event.current.type == EventType.Repaint;
            bool notice = repaint && Time.unscaledTime < _toggleNoticeUntil;
            // World markers need a Repaint event, the markers switched on, a successful refresh,
            // no open panel and a hidden cursor.
            bool world = repaint && _visible && _active && !_panel.IsOpen && _player != null && !Cursor.visible;
            // Fora de Repaint só o painel aberto precisa dos eventos.
            if (!notice && !world && !_panel.IsOpen) return;

            Ui.EnsureStyles();

            // Aviso de ligar/desligar.
            if (notice) DrawToggleNotice();

            // Called on every event while open so the panel can take input; outside Repaint it is
            // the only drawing here.
            _panel.Draw();

            if (!world) return;
            var cam = GetCamera();
            if (cam == null) return;

            const float size = Plugin.IconSize;
            // Cartas de jogador primeiro, pickups depois, baús por cima (mais perto = mais na frente).
            for (int i = _players.Count - 1; i >= 0; i--) DrawPlayerCard(cam, _players[i], size);

            // Walking each list backwards draws far targets first, so nearer ones overlap them.
            for (int i = _pickups.Count - 1; i >= 0; i--)
            {
                var target = _pickups[i];
                if (!TryWorldToGui(cam, target.Position, false, size, out var gui)) continue;
                DrawMarker(gui, size, target.Icon, new Rect(0, 0, 1, 1),
                    Txt.Distance(target.Distance), target.TextColor, 0.85f);
                if (target.TopLabel != null)
                    Ui.Outlined(new Rect(gui.x - 80f, gui.y - size / 2f - 20f, 160f, 20f),
                        target.TopLabel, Ui.Tiny, Ui.WithAlpha(target.TextColor, 0.85f),
                        TextAnchor.LowerCenter, 2f);
            }

            // Baús: maiores que os outros ícones; o mais próximo ainda maior e opaco;
            // cor da distância pela raridade.
            for (int i = _chests.Count - 1; i >= 0; i--)
            {
                var target = _chests[i];
                // Index 0 is the nearest chest because RefreshChests sorts ascending.
                bool nearest = i == 0;
                if (!TryWorldToGui(cam, target.Position, false, size, out var gui)) continue;

                // With size 32 the nearest chest is 32 × 1.5 × 1.375 = 66 px and the rest 44 px.
                float chestSize = (nearest ? size * 1.5f : size)
                    * 1.375f;
                float alpha = nearest ? 1f : 0.8f;
                var rarity = target.Rarity;
                var icon = ChestIcons.Get(rarity, target.Kind);
                DrawMarker(gui, chestSize, icon, new Rect(0, 0, 1, 1),
                    Txt.Distance(target.Distance), ChestIcons.MetalColor(rarity), alpha);
            }

            // Entrada da caverna: presa à borda da tela quando fora de vista, ícone da própria caverna + distância.
            var entranceGui = Vector2.zero;
            // Only marker drawn with clamping on, so it stays pinned to the screen edge when off
            // view or behind the camera.
            if (_insideCave && IconToggles.Get(IconKind.CaveEntrance)
                && TryWorldToGui(cam, CaveEntrancePosition, true, size, out entranceGui))
            {
                var entranceIcon = _entranceSprite != null ? _entranceSprite.texture : Texture2D.whiteTexture;
                // A sprite may sit inside an atlas, so its UV rect is computed; the fallback white
                // texture uses the full rect.
                var entranceUv = _entranceSprite != null ? SpriteUV(_entranceSprite) : new Rect(0, 0, 1, 1);
                DrawMarker(entranceGui, size, entranceIcon, entranceUv,
                    Plugin.EntranceLabel + " " + Txt.Distance(_entranceDistance),
                    new Color(0.7f, 0.9f, 1f), 0.95f);
            }

            // Resets the tint so later GUI drawing is not left coloured.
            GUI.color = Color.white;
        }

        /// <summary>
        /// Draws a card whose bottom edge sits above the player's head, with class icon, name, live
        /// distance, health bar and held weapon.
        /// </summary>
        private void DrawPlayerCard(Camera cam, PlayerTarget target, float size)
        {
            if (target.Player == null) return;
            var head = target.Player.transform.position + Vector3.up * PlayerCardHeight;
            if (!TryWorldToGui(cam, head, false, size, out var gui)) return;

            // A carta escala com o tamanho do ícone (base 32 px).
            float s = size / 32f;
            // Everything scales by size / 32, so at size 32 the card is 176 × 46 px and at 48 it
            // is 264 × 69 px.
            float width = 176f * s, height = 46f * s;
            // Rounded to whole pixels and centred horizontally on the projected point, with the
            // card rising above it.
            var card = new Rect(Mathf.Round(gui.x - width / 2f), Mathf.Round(gui.y - height), width, height);
            Ui.Plate(card, 0.92f);

            float pad = 5f * s;
            var face = new Rect(card.x + pad, card.y + pad, 36f * s, 36f * s);
            Ui.Icon(face, target.ClassIcon, 1f);

            float textX = face.xMax + 5f * s;
            float textW = card.xMax - pad - textX;
            var nameRow = new Rect(textX, card.y + 2 * s, textW, 18f * s);
            Ui.Label(nameRow, target.Name, Ui.Small, target.Dead ? Ui.HpLow : Ui.Title, TextAnchor.MiddleLeft, true);
            // Distance is worked out at draw time from both transforms, so it stays current
            // between refreshes.
            Ui.Label(nameRow, Txt.Distance(Vector3.Distance(_player.transform.position, target.Player.transform.position)),
                Ui.Tiny, Ui.Dim, TextAnchor.MiddleRight, true);

            // When there is no weapon icon the bar takes the full text width.
            float iconW = target.WeaponIcon != null ? 20f * s : 0f;
            var barRow = new Rect(textX, card.y + 22 * s,
                textW - (iconW > 0 ? iconW + 3f * s : 0f), 17f * s);
            // A dead player shows an empty bar; a fill of 0.3 or less uses the low-health colour.
            Ui.Bar(barRow, target.Dead ? 0f : target.Fill, target.Fill <= 0.3f ? Ui.HpLow : Ui.HpFill, target.Health, Ui.Tiny);

            if (iconW > 0)
                Ui.Icon(new Rect(card.xMax - pad - iconW, barRow.y - 1f * s, iconW, iconW), target.WeaponIcon, 1f);
        }

        /// <summary>
        /// Draws the on/off banner across the full width at 12% of the screen height, as a dark
        /// copy offset by 2 px under a green or orange one.
        /// </summary>
        private void DrawToggleNotice()
        {
            // GUI.skin is usable only inside OnGUI, so the style is built on the first draw and
            // reused.
            if (_noticeStyle == null)
            {
                _noticeStyle = new GUIStyle(GUI.skin.label)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontSize = 20,
                    fontStyle = FontStyle.Bold,
                };
                _noticeStyle.normal.textColor = Color.white;
            }

            // Faixa a 12% da altura da tela, com sombra.
            string text = _visible ? Catedral.Lang.T("Ícones ligados", "Icons on")
                                   : Catedral.Lang.T("Ícones desligados", "Icons off");
            var rect = new Rect(0f, Screen.height * 0.12f, Screen.width, 32f);
            GUI.color = new Color(0f, 0f, 0f, 0.85f);
            GUI.Label(new Rect(rect.x + 2f, rect.y + 2f, rect.width, rect.height), text, _noticeStyle);
            GUI.color = _visible ? new Color(0.55f, 1f, 0.55f) : new Color(1f, 0.6f, 0.4f);
            GUI.Label(rect, text, _noticeStyle);
            GUI.color = Color.white;
        }

        /// <summary>
        /// Converts the sprite's pixel rect to 0–1 texture coordinates; a 32 × 32 sprite at (64, 0)
        /// in a 256 × 128 texture gives (0.25, 0, 0.125, 0.25).
        /// </summary>
        private static Rect SpriteUV(Sprite sprite)
        {
            var r = sprite.textureRect;
            var tex = sprite.texture;
            return new Rect(r.x / tex.width, r.y / tex.height, r.width / tex.width, r.height / tex.height);
        }

        // clampToScreen: fixa na borda da tela quando o alvo está fora de vista em vez de sumir.
        private static bool TryWorldToGui(Camera cam, Vector3 world, bool clampToScreen, float margin, out Vector2 guiPos)
        {
            // A negative z means the point is behind the camera, where the x and y from the
            // projection come out mirrored.
            var screen = cam.WorldToScreenPoint(world);
            bool behind = screen.z < 0f;
            if (behind)
            {
                if (!clampToScreen) { guiPos = default; return false; }
                // Mirroring puts a point behind the camera on the side it would be turned towards.
                screen.x = Screen.width - screen.x;
                screen.y = Screen.height - screen.y;
            }

            bool outside = behind
                || screen.x < 0f || screen.x > Screen.width
                || screen.y < 0f || screen.y > Screen.height;

            if (outside && !clampToScreen) { guiPos = default; return false; }

            if (outside)
            {
                // Screen y grows upwards, so 0 is the bottom edge before clamping.
                if (behind) screen.y = 0f; // alvo atrás vai para a borda de baixo
                // Clamping by the margin keeps the whole icon on screen.
                screen.x = Mathf.Clamp(screen.x, margin, Screen.width - margin);
                screen.y = Mathf.Clamp(screen.y, margin, Screen.height - margin);
            }

            // GUI y grows downwards, so it is flipped; on a 1920 × 1080 screen with margin 32, a
            // point behind at (300, 500) mirrors to (1620, 580), becomes (1620, 32) and returns
            // (1620, 1048).
            guiPos = new Vector2(screen.x, Screen.height - screen.y);
            return true;
        }

        /// <summary>
        /// Draws a square icon centred on the point with a 2 px dark shadow, then a 160 px wide
        /// outlined text line just below it, all tinted by alpha.
        /// </summary>
        private void DrawMarker(Vector2 center, float iconSize, Texture texture, Rect uv, string text, Color textColor, float alpha)
        {
            // Ícone alinhado a pixel inteiro, com sombra deslocada.
            var rect = new Rect(
                Mathf.Round(center.x - iconSize / 2f),
                Mathf.Round(center.y - iconSize / 2f),
                iconSize, iconSize);

            // The shadow uses 45% of the marker's alpha, so it fades along with the icon.
            GUI.color = new Color(0f, 0f, 0f, alpha * 0.45f);
            GUI.DrawTextureWithTexCoords(new Rect(rect.x + 2, rect.y + 2, rect.width, rect.height), texture, uv, true);
            GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTextureWithTexCoords(rect, texture, uv, true);
            GUI.color = Color.white;

            // The text colour keeps its own RGB but takes the marker's alpha.
            Ui.Outlined(new Rect(center.x - 80f, rect.yMax, 160f, 22f),
                text, Ui.Small, new Color(textColor.r, textColor.g, textColor.b, alpha),
                TextAnchor.UpperCenter, 2f);
        }
    }
}
