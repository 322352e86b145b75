/*
 * Shows a centred, scaled legend window in which each map icon kind can be switched on or off,
 * with All, None and Close buttons. Open puts the InputManager into Paused. Update must run every
 * frame: it closes the panel when something else changes that state or when Escape is pressed.
 * Close hands control back only while the state is still Paused, choosing Menu for a dead local
 * player and Gameplay otherwise. Draw wraps the IMGUI drawing, restores GUI.matrix afterwards, and
 * closes the panel on any exception. The row clicks and buttons write through IconToggles.
 */
using Catedral;
using UnityEngine;

namespace ChestFinder
{
    // Painel da legenda dos ícones do mapa: abre sempre no centro da tela e deixa o
    // InputManager no estado Paused enquanto está aberto.
    internal class IconPanel
    {
        const float Width = 460f;
        const float RowHeight = 46f;
        const float Pad = 22f;
        const float HeaderHeight = 54f;
        const float FooterHeight = 56f;

        /// <summary>
        /// Display order of the rows. The count also sets the window height in DrawPanel.
        /// </summary>
        static readonly IconKind[] Rows =
        {
            IconKind.Chests, IconKind.CaveEntrance, IconKind.Players, IconKind.Pets, IconKind.Lore, IconKind.Weapons,
        };

        bool _open;
        /// <summary>
        /// Unscaled time of the last Open, used by Update's Escape delay.
        /// </summary>
        float _openedAt;

        public Sprite EntranceSprite { get; set; }
        public bool IsOpen => _open;

        public void Open()
        {
            // Already open, or no InputManager yet: nothing changes, so the state is never paused
            // twice.
            if (_open || InputManager.Instance == null) return;
            _open = true;
            _openedAt = Time.unscaledTime;
            InputManager.Instance.SetState(InputManager.InputState.Paused, setCursor: true);
        }

        public void Close()
        {
            if (!_open) return;
            _open = false;
            Ui.ReleaseMouseCapture();
            // Só devolve o estado que a gente tomou: se o jogo entrou em outro menu por cima
            // (esc, inventário), é dele o comando de fechar.
            if (InputManager.Instance == null
                || InputManager.Instance.CurrentInputState != InputManager.InputState.Paused) return;
            // Local player lookup tolerates a missing GameManager, player or stats, and treats any
            // of these as alive.
            var p = GameManager.Instance != null ? GameManager.Instance.LocalPlayer : null;
            bool dead = p != null && p.PlayerStats != null && p.PlayerStats.isDead;
            InputManager.Instance.SetState(
                dead ? InputManager.InputState.Menu : InputManager.InputState.Gameplay,
                setCursor: true);
        }

        public void Update()
        {
            if (!_open) return;
            // Devolveram o estado por fora (esc, tela de morte): o painel segue a regra.
            if (InputManager.Instance == null
                || InputManager.Instance.CurrentInputState != InputManager.InputState.Paused)
            {
                // Close still runs, but its state check returns early, so the state set from
                // outside is left untouched.
                Close();
                return;
            }
            // Escape closes the panel only after 0.2 s of unscaled time since Open, so a press in
            // that first instant is ignored.
            if (Time.unscaledTime - _openedAt > 0.2f && Input.GetKeyDown(KeyCode.Escape)) Close();
        }

        public void Draw()
        {
            if (!_open) return;
            // DrawPanel replaces GUI.matrix with its own scale. The finally block puts the old
            // matrix back even after an exception.
            var prev = GUI.matrix;
            try { DrawPanel(); }
            catch (System.Exception ex)
            {
                // Closing after a failure stops the broken panel from being drawn again on the
                // next frame.
                Ui.LogOnce("painel de ícones", ex);
                Close();
            }
            finally { GUI.matrix = prev; }
        }

        void DrawPanel()
        {
            // Unscaled height: 54 + 22 + 6 × 46 + 56 + 22 = 430 for the six rows, in a 460-wide
            // window.
            float contentH = HeaderHeight + Pad + Rows.Length * RowHeight + FooterHeight + Pad;
            float scale = Ui.WindowScale(Width, contentH, 16f);
            float drawnW = Width * scale, drawnH = contentH * scale;
            // Centres the scaled window on a whole pixel. At scale 1 on a 1920×1080 screen it sits
            // at (730, 325). Every later Rect is in unscaled window units.
            GUI.matrix = Matrix4x4.TRS(
                new Vector3(Mathf.Round((Screen.width - drawnW) / 2f),
                            Mathf.Round((Screen.height - drawnH) / 2f), 0f),
                Quaternion.identity, new Vector3(scale, scale, 1f));

            Ui.Window(new Rect(0, 0, Width, contentH));

            Rect header = new Rect(10, 10, Width - 20, 44);
            Ui.Header(header);
            Ui.Label(new Rect(header.x + 16, header.y, header.width - 32, header.height),
                Lang.T("Ícones", "Icons"), Ui.Heading2, Ui.Title, TextAnchor.MiddleLeft, shadow: true);
            Ui.Label(new Rect(header.x + 16, header.y, header.width - 32, header.height),
                "F6", Ui.Small, Ui.Muted, TextAnchor.MiddleRight, shadow: true);

            // The first row starts at 54 + 11 = 65. After six rows y is 341, so the divider lands
            // at 343.
            float y = header.yMax + 11;
            foreach (var kind in Rows)
            {
                DrawRow(new Rect(Pad, y, Width - Pad * 2, RowHeight - 6), kind);
                y += RowHeight;
            }

            Ui.Divider(new Rect(Pad, y + 2, Width - Pad * 2, 4));
            // Buttons start at 430 - 56 - 6 = 368 and end at 414, leaving 16 units below them.
            float btnY = contentH - FooterHeight - 6;
            // Three buttons with two 10-unit gaps across the padded width: (460 - 44 - 20) / 3 =
            // 132 each, ending exactly at 438 = 460 - 22.
            float bw = (Width - Pad * 2 - 20) / 3f;
            if (Ui.Button(new Rect(Pad, btnY, bw, RowHeight), Lang.T("Tudo", "All"), ButtonKind.Green)) IconToggles.SetAll(true);
            if (Ui.Button(new Rect(Pad + bw + 10, btnY, bw, RowHeight), Lang.T("Nada", "None"), ButtonKind.Red)) IconToggles.SetAll(false);
            if (Ui.Button(new Rect(Pad + (bw + 10) * 2, btnY, bw, RowHeight), Lang.T("Fechar", "Close"), ButtonKind.Dark)) Close();
        }

        void DrawRow(Rect r, IconKind kind)
        {
            bool on = IconToggles.Get(kind);
            Ui.Card(r);
            if (Ui.RowButton(r, out float hovered)) IconToggles.Toggle(kind);

            // Rows are 40 high (RowHeight - 6), so the 28-unit box sits 6 down and the 32-unit
            // icon below sits 4 down, both vertically centred.
            Rect box = new Rect(r.x + 10, r.y + (r.height - 28) / 2f, 28, 28);
            Ui.Check(box, on, hovered);

            Rect icon = new Rect(box.xMax + 12, r.y + (r.height - 32) / 2f, 32, 32);
            DrawRowIcon(icon, kind, on);

            Ui.Label(new Rect(icon.xMax + 12, r.y, r.xMax - icon.xMax - 24, r.height),
                IconToggles.Name(kind), Ui.Body, on ? Ui.Text : Ui.Dim, TextAnchor.MiddleLeft, shadow: true);
        }

        void DrawRowIcon(Rect r, IconKind kind, bool on)
        {
            // Switched-off kinds show their icon at 35% opacity. The label colour also dims.
            float a = on ? 1f : 0.35f;
            switch (kind)
            {
                case IconKind.Chests:
                    // No rarity here, so the legend shows the unknown-rarity colour with the sword
                    // badge.
                    Ui.Icon(r, ChestIcons.Get(null, ChestKind.Items), a);
                    break;
                case IconKind.CaveEntrance:
                    if (EntranceSprite != null) Ui.Sprite(r, EntranceSprite, a);
                    break;
                case IconKind.Players:
                    Ui.Icon(r, MarkerIcons.Class(LocalClass()), a);
                    break;
                case IconKind.Pets:
                    Ui.Icon(r, MarkerIcons.Pet(), a);
                    break;
                case IconKind.Lore:
                    Ui.Icon(r, MarkerIcons.Note(), a);
                    break;
                case IconKind.Weapons:
                    Ui.Icon(r, MarkerIcons.Weapon(WeaponLook.Melee, null), a);
                    break;
            }
        }

        static PlayerClass LocalClass()
        {
            var p = GameManager.Instance != null ? GameManager.Instance.LocalPlayer : null;
            return p != null ? p.playerClass : PlayerClass.Default;
        }
    }
}
