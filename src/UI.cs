/*
 * Builds a small pixel-art toolkit on top of Unity's immediate-mode GUI: palette colours, text
 * styles, textures generated in code, drawing helpers and two clickable controls. EnsureTextures
 * builds the nine-slice styles lazily and keeps them in static fields. EnsureStyles rebuilds the
 * text styles each time GameFont returns a different font, so callers run it before reading
 * Heading1, Body and the others. Every drawing helper paints only during Repaint events and
 * restores GUI.color after tinting. Button and RowButton claim the mouse through
 * GUIUtility.hotControl on MouseDown and report a click on MouseUp, while hover fades are eased
 * over time in one shared dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChestFinder
{
    // Interface do mod (pausa + configuracao) em estilo medieval.
    //  - Moldura em pixel art (madeira + dourado), gerada em codigo.
    //  - Tipografia: a fonte pixel do proprio jogo (Jersey10), com fallback nativo.
    //  - Botoes esculpidos: verde, vermelho, ardosia e ambar.
    // Cores e texturas criadas em codigo.
    internal static class Ui
    {
        /// <summary>
        /// Ink, Navy, NavyLight, Gold and the three Wood shades are also baked into the generated
        /// textures, so a change to them reaches those textures only when EnsureTextures builds
        /// them.
        /// </summary>
        public static readonly Color Ink       = Rgb(0x0B0D12);
        public static readonly Color Navy      = Rgb(0x131720);
        public static readonly Color NavyLight = Rgb(0x1B2130);

        public static readonly Color Gold      = Rgb(0xB5A270);
        public static readonly Color Wood      = Rgb(0x4C2E31);
        public static readonly Color WoodLight = Rgb(0x6B4346);
        public static readonly Color WoodDark  = Rgb(0x2E1B1D);

        public static readonly Color Title  = Rgb(0xFFD98A);
        public static readonly Color Text   = Rgb(0xF4EFE2);
        public static readonly Color Muted  = Rgb(0xA9B0C0);
        public static readonly Color Dim    = Rgb(0x6C7385);

        public static readonly Color HpFill   = Rgb(0x39B54A);
        public static readonly Color HpLow    = Rgb(0xE0503A);
        public static readonly Color ManaFill = Rgb(0x3F8FE0);

        private static Color Rgb(int rgb)
        {
            // Splits a 0xRRGGBB integer into channels with alpha fixed at 1; for example 0xB5A270
            // gives r = 181/255 ≈ 0.71, g = 162/255 ≈ 0.64, b = 112/255 ≈ 0.44.
            return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f,
                             (rgb & 0xFF) / 255f, 1f);
        }

        public static Color WithAlpha(Color c, float a)
        {
            // Keeps the RGB channels and replaces only alpha; Divider uses it for its faint gold
            // line.
            return new Color(c.r, c.g, c.b, a);
        }

        // Tamanho de uma janela seguindo a resolucao REAL da tela.
        public static float WindowScale(float width, float height, float margin = 16f)
        {
            // Grows the UI with screen height above 1080 but never below 1; the fit term then
            // shrinks it when the window plus margin would not fit. On a 2560x1440 screen with an
            // 800x600 window, auto = 1.333 and fit = min(2544/800, 1424/600) = 2.373, so the
            // result is 1.333. On an 800x600 screen the same window gives fit ≈ 0.973, so it
            // shrinks. The final clamp keeps the result between 0.4 and 4.
            float auto = Mathf.Max(1f, Screen.height / 1080f);

            float fit = Mathf.Min((Screen.width - margin) / width,
                                  (Screen.height - margin) / height);

            return Mathf.Clamp(Mathf.Min(auto, fit), 0.4f, 4f);
        }

        // ------------------------------------------------------------------
        // Fonte pixel do jogo: a propria Jersey10 reaproveitada.
        // ------------------------------------------------------------------
        private static Font _gameFont;
        /// <summary>
        /// Unscaled time before which GameFont will not scan again; it only matters while no font
        /// has been found.
        /// </summary>
        private static float _nextFontSearch;
        /// <summary>
        /// Counts the scans so far and picks the 2 s or 30 s retry interval.
        /// </summary>
        private static int _fontSearches;

        public static Font GameFont
        {
            get
            {
                // Once a font is cached, every later call returns it without scanning. If that
                // font object is destroyed, Unity's overloaded == makes it compare as null, and
                // the scanning starts again.
                if (_gameFont != null || Time.unscaledTime < _nextFontSearch)
                {
                    return _gameFont;
                }

                // The first 30 failed searches run every 2 s, roughly the first minute, and after
                // that every 30 s.
                _fontSearches++;
                // Sem a fonte, procura a cada 2 segundos; depois de 30 tentativas, a cada 30 segundos.
                _nextFontSearch = _fontSearches > 30 ? Time.unscaledTime + 30f
                                                       : Time.unscaledTime + 2f;
                // FindObjectsOfTypeAll also returns loaded assets that are not in a scene. If it
                // throws, the error is logged and the previous value of _gameFont stays.
                try
                {
                    Font best = null;
                    foreach (Font f in Resources.FindObjectsOfTypeAll<Font>())
                    {
                        if (f == null || f.name == null) { continue; }
                        // Accepts any name that starts with Jersey10, ignoring case. The first
                        // match is kept, and a later exact Jersey10-Regular match replaces it.
                        // With only Jersey10-Bold loaded, Bold is used; with Bold and Regular both
                        // loaded, Regular wins.
                        if (!f.name.StartsWith("Jersey10", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // Prefere a variante Regular.
                        if (best == null || f.name.Equals("Jersey10-Regular", StringComparison.OrdinalIgnoreCase))
                        {
                            best = f;
                        }
                    }
                    // Stays null when nothing matched, so the next scan waits for the scheduled
                    // time.
                    _gameFont = best;
                }
                catch (Exception ex)
                {
                    LogOnce("fonte do jogo", ex);
                }

                return _gameFont;
            }
        }

        /// <summary>
        /// Null until EnsureStyles first runs; Bar and Button fall back to Tiny and Body, which
        /// Label ignores while they are null.
        /// </summary>
        public static GUIStyle Heading1, Heading2, Body, Small, Tiny, SmallWrap;
        private static Font _stylesFont;
        private static bool _stylesBuilt;

        // Recriados quando a fonte passa a existir (o menu carrega antes da fonte estar disponivel).
        public static void EnsureStyles()
        {
            // Must run inside OnGUI, because Make copies GUI.skin.label.
            Font font = GameFont;
            // Rebuilds only when the font reference changes. In practice that is once with the
            // built-in fallback font (null) and once more when the game font appears.
            if (_stylesBuilt && font == _stylesFont)
            {
                return;
            }

            // The flag and the font are recorded before building, so the next call compares
            // against the font these styles were made for.
            _stylesBuilt = true;
            _stylesFont = font;

            // Com a fonte nativa os tamanhos sao reduzidos.
            float k = font != null ? 1f : 0.7f;

            // With the fallback font, every size is scaled by 0.7: Heading1 42 becomes round(29.4)
            // = 29 and Tiny 20 becomes 14. Make never goes below 8.
            Heading1 = Make(font, 42, k, TextAnchor.MiddleLeft, false);
            Heading2 = Make(font, 30, k, TextAnchor.MiddleLeft, false);
            Body = Make(font, 25, k, TextAnchor.MiddleLeft, false);
            Small = Make(font, 22, k, TextAnchor.MiddleLeft, false);
            Tiny  = Make(font, 20, k, TextAnchor.MiddleLeft, false);
            SmallWrap = Make(font, 22, k, TextAnchor.UpperLeft, true);
        }

        private static GUIStyle Make(Font font, int size, float k, TextAnchor anchor, bool wrap)
        {
            // Copies the skin's label style, then removes padding and margin and makes all text
            // colours white. The final colour therefore comes from GUI.color in Label and
            // Outlined. Rich text is off, so tags print as written. Non-wrapping styles let text
            // overflow the rect, and wrapping styles clip it.
            return new GUIStyle(GUI.skin.label)
            {
                font = font,
                fontSize = Mathf.Max(8, Mathf.RoundToInt(size * k)),
                fontStyle = FontStyle.Normal,
                alignment = anchor,
                wordWrap = wrap,
                richText = false,
                clipping = wrap ? TextClipping.Clip : TextClipping.Overflow,
                padding = new RectOffset(0, 0, 0, 0),
                margin = new RectOffset(0, 0, 0, 0),
                normal = { textColor = Color.white },
                hover = { textColor = Color.white },
                active = { textColor = Color.white }
            };
        }

        /// <summary>
        /// One shared GUIContent reused by every TextWidth call to avoid allocations; each call
        /// overwrites its text.
        /// </summary>
        private static readonly GUIContent TempContent = new GUIContent();

        public static float TextWidth(string text, GUIStyle style)
        {
            // Empty or null text returns 0 without measuring.
            if (string.IsNullOrEmpty(text)) { return 0f; }
            TempContent.text = text;
            // Measures with the style's own font and size, so the width changes when EnsureStyles
            // swaps the font.
            return style.CalcSize(TempContent).x;
        }

        /// <summary>
        /// Gives callers the same nine-slice plate style that Plate draws, with the textures built
        /// first.
        /// </summary>
        public static GUIStyle PlateStyle
        {
            get
            {
                EnsureTextures();
                return _plate;
            }
        }

        // ------------------------------------------------------------------
        // Texturas/estilos (criados em codigo)
        // ------------------------------------------------------------------
        private static bool _texturesBuilt;
        /// <summary>
        /// All six styles are created together by EnsureTextures and hold only a normal background.
        /// </summary>
        private static GUIStyle _window, _header, _card, _inset, _barFill, _plate;
        /// <summary>
        /// The three button arrays are indexed by the ButtonKind value, clamped to 0–3, in the
        /// order of the variants table: green, red, slate, amber.
        /// </summary>
        private static readonly GUIStyle[] ButtonNormal = new GUIStyle[4];
        private static readonly GUIStyle[] ButtonHover = new GUIStyle[4];
        private static readonly GUIStyle[] ButtonPressed = new GUIStyle[4];
        /// <summary>
        /// White textures whose alpha falls off radially; Window tints _shade to draw its shadow,
        /// and Glow tints _glow.
        /// </summary>
        private static Texture2D _glow, _shade;

        /// <summary>
        /// A small grid of pixels using top-down coordinates like the GUI, turned into a Texture2D
        /// scaled up by an integer factor.
        /// </summary>
        private sealed class PixelCanvas
        {
            private readonly int _w, _h;
            private readonly Color32[] _c;

            /// <summary>
            /// The array starts as all-zero Color32, so any pixel never painted is fully
            /// transparent.
            /// </summary>
            public PixelCanvas(int w, int h) { _w = w; _h = h; _c = new Color32[w * h]; }

            public void Set(int x, int y, Color32 color)
            {
                // Writes outside the grid are dropped, so Fill and Round can run past the edges
                // without any bounds logic of their own.
                if (x < 0 || y < 0 || x >= _w || y >= _h) { return; }
                // Texture rows start at the bottom, so y is flipped on write: on a 24-high canvas,
                // y = 0 goes to row 23, the top of the texture.
                _c[(_h - 1 - y) * _w + x] = color; // y cresce para baixo
            }

            /// <summary>
            /// A zero or negative width or height draws nothing.
            /// </summary>
            public void Fill(int x, int y, int w, int h, Color32 color)
            {
                for (int yy = y; yy < y + h; yy++)
                {
                    for (int xx = x; xx < x + w; xx++)
                    {
                        Set(xx, yy, color);
                    }
                }
            }

            // Retangulo com cantos recortados em 45 graus.
            public void Round(int x0, int y0, int w, int h, int r, Color32 color)
            {
                for (int yy = 0; yy < h; yy++)
                {
                    for (int xx = 0; xx < w; xx++)
                    {
                        // d is the distance to the nearest vertical edge plus the distance to the
                        // nearest horizontal edge. Pixels with d < r are skipped, which cuts a
                        // diagonal corner. With r = 2, each corner loses three pixels, (0,0),
                        // (1,0) and (0,1); with r = 1 it loses only the corner pixel.
                        int d = Mathf.Min(xx, w - 1 - xx) + Mathf.Min(yy, h - 1 - yy);
                        if (d < r) { continue; }
                        Set(x0 + xx, y0 + yy, color);
                    }
                }
            }

            public Texture2D ToTexture(string name, int scale)
            {
                // The source cells were already flipped by Set, so rows are copied in order.
                int w = _w * scale, h = _h * scale;
                var tex = new Texture2D(w, h, TextureFormat.RGBA32, false)
                {
                    filterMode = FilterMode.Point,
                    wrapMode = TextureWrapMode.Clamp,
                    hideFlags = HideFlags.HideAndDontSave,
                    name = name
                };
                var pixels = new Color32[w * h];
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        // Nearest-neighbour upscale: with scale 2, texture pixel (5,3) reads
                        // canvas cell (2,1).
                        pixels[y * w + x] = _c[(y / scale) * _w + (x / scale)];
                    }
                }
                tex.SetPixels32(pixels);
                // Uploads without mipmaps and marks the texture no longer readable, which frees
                // its CPU-side copy. HideAndDontSave keeps it alive across scene loads and out of
                // the hierarchy.
                tex.Apply(false, true);
                return tex;
            }
        }

        private static void EnsureTextures()
        {
            // Also checks the window background, so if Unity destroys that texture (it then
            // compares as null) the whole set is generated again.
            if (_texturesBuilt && _window != null && _window.normal.background != null)
            {
                return;
            }

            // Set before building, so a draw call made during the build does not start a second
            // one.
            _texturesBuilt = true;

            // Implicit Color to Color32 conversion gives the byte values the canvas stores.
            Color32 ink = Ink, navy = Navy, navyLight = NavyLight, gold = Gold;
            Color32 wood = Wood, woodLight = WoodLight, woodDark = WoodDark;
            Color32 slate = new Color32(0x25, 0x2C, 0x3D, 0xFF);
            Color32 steelLight = new Color32(0x60, 0x5B, 0x4D, 0xFF);

            // ---- Moldura (pixel art em madeira e dourado) ----
            const int wS = 2;
            // 24x24 canvas at scale 2 gives a 48x48 texture. The 12-pixel border equals 6 canvas
            // cells per side: the wood ring (0–3), the gold line (4) and the ink line (5). These
            // stay sharp, and only the navy centre from cell 6 onward stretches.
            var window = new PixelCanvas(24, 24);
            window.Round(0, 0, 24, 24, 2, ink);
            window.Round(1, 1, 22, 22, 1, wood);
            window.Fill(2, 1, 20, 1, woodLight);
            window.Fill(1, 2, 1, 19, woodLight);
            window.Fill(1, 22, 22, 1, woodDark);
            window.Fill(22, 2, 1, 20, woodDark);
            window.Fill(4, 4, 16, 16, gold);
            window.Fill(5, 5, 14, 14, ink);
            window.Fill(6, 6, 12, 12, navy);
            // Rebites nos cantos.
            Color32 rivet = new Color32(0xFF, 0xD8, 0x6A, 0xFF);
            // One rivet sits two cells in from each corner, on the wood ring.
            foreach ((int rx, int ry) in new[] { (2, 2), (21, 2), (2, 21), (21, 21) })
            {
                window.Set(rx, ry, rivet);
            }
            _window = Nine(window.ToTexture("ChestFinder_UiWindow", wS), 12, 12, 12, 12);

            // Faixa do cabecalho: madeira com frisos escuros e filete dourado na base.
            const int hS = 2;
            const int hW = 8, hH = 16;
            // 8x16 canvas at scale 2. Borders 0/0 let the strip stretch sideways freely. Top 4 and
            // bottom 6 texture pixels keep canvas rows 0–1 and 13–15 fixed, so the dark line, gold
            // fillet and ink edge at the base never stretch. Rows 2–12, including the stripes at 5
            // and 10, stretch vertically.
            var header = new PixelCanvas(hW, hH);
            header.Fill(0, 0, hW, hH, wood);      // madeira
            header.Fill(0, 0, hW, 1, woodLight);
            header.Fill(0, 5, hW, 1, woodDark);
            header.Fill(0, 10, hW, 1, woodDark);
            header.Fill(0, hH - 3, hW, 1, woodDark);
            header.Fill(0, hH - 2, hW, 1, gold);
            header.Fill(0, hH - 1, hW, 1, ink);
            _header = Nine(header.ToTexture("ChestFinder_UiHeader", hS), 0, 0, 4, 6);

            // ---- Cartao ----
            const int cS = 2;
            // The 8-pixel border equals 4 canvas cells: outline, steel ring and the slate top line
            // at row 2 stay fixed while the navy centre stretches.
            var card = new PixelCanvas(12, 12);
            card.Round(0, 0, 12, 12, 2, ink);
            card.Round(1, 1, 10, 10, 1, steelLight);
            card.Fill(2, 2, 8, 8, navyLight);
            card.Fill(2, 2, 8, 1, slate);
            _card = Nine(card.ToTexture("ChestFinder_UiCard", cS), 8, 8, 8, 8);

            // ---- Cavidade escura (barras, caixas) ----
            const int iS = 2;
            // Row 1 darker and row 6 lighter than the fill give a recessed look. The 6-pixel
            // border keeps three cells per side, leaving a two-cell centre to stretch.
            var inset = new PixelCanvas(8, 8);
            inset.Round(0, 0, 8, 8, 1, ink);
            inset.Fill(1, 1, 6, 6, new Color32(0x0E, 0x11, 0x18, 0xFF));
            inset.Fill(1, 1, 6, 1, new Color32(0x06, 0x08, 0x0C, 0xFF));
            inset.Fill(1, 6, 6, 1, new Color32(0x24, 0x2A, 0x3A, 0xFF));
            _inset = Nine(inset.ToTexture("ChestFinder_UiInset", iS), 6, 6, 6, 6);

            // ---- Preenchimento da barra (cinza, tingido ao desenhar) ----
            const int fS = 2;
            // Painted in greys so a tint from Draw multiplies into the bar colour. The white top
            // row shows the tint at full strength, and the lower rows darken it. Borders keep the
            // top 2 and bottom 3 rows unstretched.
            var barFill = new PixelCanvas(4, 8);
            barFill.Fill(0, 0, 4, 8, new Color32(0xD8, 0xD8, 0xD8, 0xFF));
            barFill.Fill(0, 0, 4, 1, new Color32(0xFF, 0xFF, 0xFF, 0xFF));
            barFill.Fill(0, 5, 4, 1, new Color32(0xBC, 0xBC, 0xBC, 0xFF));
            barFill.Fill(0, 6, 4, 2, new Color32(0x9C, 0x9C, 0x9C, 0xFF));
            _barFill = Nine(barFill.ToTexture("ChestFinder_UiBarFill", fS), 0, 0, 4, 6);

            // ---- Placa translucida ----
            const int pS = 2;
            // Its colours carry partial alpha, so the game shows through; Plate can fade it
            // further.
            var plate = new PixelCanvas(8, 8);
            plate.Round(0, 0, 8, 8, 2, new Color32(0x05, 0x06, 0x09, 0xC8));
            plate.Round(1, 1, 6, 6, 1, new Color32(0x10, 0x13, 0x1B, 0xBE));
            plate.Fill(2, 1, 4, 1, new Color32(0x2A, 0x30, 0x40, 0xBE));
            _plate = Nine(plate.ToTexture("ChestFinder_UiPlate", pS), 6, 6, 6, 6);

            // ---- Botoes pixel art ----
            (Color32 fill, Color32 light, Color32 lip)[] variants =
            {
                // Verde
                (new Color32(0x1F, 0x9A, 0x12, 0xFF), new Color32(0x5C, 0xCF, 0x4A, 0xFF), new Color32(0x0C, 0x45, 0x0A, 0xFF)),
                // Vermelho
                (new Color32(0xB2, 0x24, 0x2E, 0xFF), new Color32(0xE4, 0x5A, 0x64, 0xFF), new Color32(0x6D, 0x24, 0x2E, 0xFF)),
                // Ardosia
                (new Color32(0x2B, 0x31, 0x42, 0xFF), new Color32(0x46, 0x50, 0x6A, 0xFF), new Color32(0x14, 0x18, 0x21, 0xFF)),
                // Ambar
                (new Color32(0xD9, 0x9A, 0x12, 0xFF), new Color32(0xFF, 0xD4, 0x5A, 0xFF), new Color32(0x7A, 0x4A, 0x08, 0xFF))
            };

            // Each variant gets normal, hover and pressed textures. All use bottom border 10,
            // which is 5 canvas rows, so the lip below the face never stretches.
            for (int v = 0; v < variants.Length; v++)
            {
                (Color32 fill, Color32 light, Color32 lip) = variants[v];

                // The variant index in the name keeps each texture name unique.
                ButtonNormal[v] = Nine(ButtonTexture($"ChestFinder_UiButton{v}", fill, light, lip, ink, false), 6, 6, 6, 10);

                // Ao passar o mouse: face mais clara e contorno dourado.
                ButtonHover[v] = Nine(ButtonTexture($"ChestFinder_UiButton{v}Hover", Lighten(fill, 0.16f), Lighten(light, 0.2f),
                    lip, new Color32(0xFF, 0xE2, 0x9A, 0xFF), false), 6, 6, 6, 10);

                // Pressed uses a 10% darker face, and the normal fill colour takes the highlight's
                // place.
                ButtonPressed[v] = Nine(ButtonTexture($"ChestFinder_UiButton{v}Pressed", Darken(fill, 0.1f), fill, lip, ink, true), 6, 6, 6, 10);
            }

            // ---- Brilho (sombra da janela e destaque dos botoes ao passar o mouse) ----
            _glow = RadialTexture("ChestFinder_UiGlow", 48, 2f);
            _shade = RadialTexture("ChestFinder_UiShade", 48, 1.2f);
        }

        private static Texture2D ButtonTexture(string name, Color32 fill, Color32 light, Color32 lip, Color32 outline, bool pressed)
        {
            // 16x16 canvas at scale 2, giving a 32x32 texture.
            const int bW = 16, bH = 16, bS = 2;
            var button = new PixelCanvas(bW, bH);
            button.Round(0, 0, bW, bH, 2, outline);
            button.Round(1, 1, bW - 2, bH - 2, 1, lip);
            if (pressed)
            {
                // Pressed: the face covers rows 3–13, two rows lower, over the bottom lip, leaving
                // the lip visible only above it in rows 1–2.
                button.Fill(1, 3, bW - 2, bH - 5, fill);
                button.Fill(2, 3, bW - 4, 1, light);
            }
            else
            {
                // Raised: the face fills rows 1–11, and the lip shows below it in rows 12–14,
                // above the outline row 15.
                button.Fill(2, 1, bW - 4, bH - 5, fill);      // face levemente acima
                button.Fill(1, 2, bW - 2, bH - 6, fill);
                button.Fill(2, 1, bW - 4, 1, light);          // topo
                // Single light pixels at both ends of row 2 carry the top highlight around the cut
                // corners.
                button.Set(1, 2, light);
                button.Set(bW - 2, 2, light);
                // Row 11, the bottom of the raised face, is darkened 12% as a shade line above the
                // lip.
                button.Fill(1, bH - 5, bW - 2, 1, Darken(fill, 0.12f));
            }
            return button.ToTexture(name, bS);
        }

        private static Texture2D RadialTexture(string name, int size, float power)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,   // suaviza o contorno do brilho/sombra
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave,
                name = name
            };
            var pixels = new Color32[size * size];
            // c is the centre, 23.5 for size 48. d is 0 there, 1 at the edge midpoints and above 1
            // toward the corners, where Clamp01 makes the alpha 0.
            float c = (size - 1) / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c;
                    float a = Mathf.Pow(Mathf.Clamp01(1f - d), power);
                    // White RGB, so GUI.color decides the final colour.
                    pixels[y * size + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(a * 255f));
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply(false, true);
            return tex;
        }

        private static Color32 Lighten(Color32 c, float k)
        {
            // The Min caps each channel at 255 before the byte cast, so a k above 1 cannot wrap
            // around; alpha is unchanged.
            return new Color32((byte)Mathf.Min(255f, c.r + (255 - c.r) * k),
                               (byte)Mathf.Min(255f, c.g + (255 - c.g) * k),
                               (byte)Mathf.Min(255f, c.b + (255 - c.b) * k), c.a);
        }

        private static Color32 Darken(Color32 c, float k)
        {
            // Scales each channel toward 0, and the cast truncates: 0x1F·0.9 = 27.9 becomes 27.
            return new Color32((byte)(c.r * (1f - k)), (byte)(c.g * (1f - k)), (byte)(c.b * (1f - k)), c.a);
        }

        private static GUIStyle Nine(Texture2D tex, int left, int right, int top, int bottom)
        {
            // Border values are in texture pixels, and GUIStyle draws those edges unstretched.
            // Only the normal state has a background, which is all Draw uses because it passes
            // false for every state flag.
            return new GUIStyle()
            {
                border = new RectOffset(left, right, top, bottom),
                normal = { background = tex }
            };
        }

        private static bool Repaint
        {
            get { return Event.current.type == EventType.Repaint; }
        }

        private static void Draw(Rect r, GUIStyle style)
        {
            // Skips non-repaint events, a null style, and rects with no area.
            if (!Repaint || style == null || r.width <= 0f || r.height <= 0f) { return; }
            style.Draw(r, false, false, false, false);
        }

        private static void Draw(Rect r, GUIStyle style, Color tint)
        {
            if (!Repaint) { return; }
            Color prev = GUI.color;
            // Multiplies the tint by the current GUI.color, so an outer fade set by the caller
            // still applies; the colour is restored after.
            GUI.color = new Color(tint.r * prev.r, tint.g * prev.g, tint.b * prev.b, tint.a * prev.a);
            Draw(r, style);
            GUI.color = prev;
        }

        public static void Window(Rect r)
        {
            EnsureTextures();
            if (!Repaint) { return; }
            // Sombra suave a volta da janela
            Color prev = GUI.color;
            // The shadow is drawn before the frame so it sits beneath it. Its rect extends 30 px
            // to each side, 10 px above and 50 px below, which shifts it downward. It uses 45%
            // black scaled by the current alpha.
            GUI.color = new Color(0f, 0f, 0f, 0.45f * prev.a);
            GUI.DrawTexture(new Rect(r.x - 30f, r.y - 10f, r.width + 60f, r.height + 60f), _shade);
            GUI.color = prev;
            Draw(r, _window);
        }

        public static void Header(Rect r)
        {
            EnsureTextures();
            Draw(r, _header);
        }

        public static void Card(Rect r)
        {
            EnsureTextures();
            Draw(r, _card);
        }

        public static void Inset(Rect r)
        {
            EnsureTextures();
            Draw(r, _inset);
        }

        public static void Plate(Rect r, float alpha = 1f)
        {
            EnsureTextures();
            // alpha multiplies the plate's own partial transparency.
            Draw(r, _plate, new Color(1f, 1f, 1f, alpha));
        }

        // Retangulo liso (sem textura).
        public static void Solid(Rect r, Color color)
        {
            if (!Repaint) { return; }
            Color prev = GUI.color;
            GUI.color = new Color(color.r * prev.r, color.g * prev.g, color.b * prev.b, color.a * prev.a);
            // A tinted white texture, so the colour multiplies with GUI.color like the other
            // helpers.
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = prev;
        }

        // Linha divisoria: sombra escura e filete dourado.
        public static void Divider(Rect r)
        {
            // Uses only the top 4 px of r, whatever its height: 2 px of shadow, then 2 px of gold
            // at 25% alpha.
            Solid(new Rect(r.x, r.y, r.width, 2), new Color(0f, 0f, 0f, 0.5f));
            Solid(new Rect(r.x, r.y + 2, r.width, 2), WithAlpha(Gold, 0.25f));
        }

        public static void Glow(Rect r, Color color)
        {
            EnsureTextures();
            if (!Repaint) { return; }
            Color prev = GUI.color;
            // Unlike Solid, the RGB replaces GUI.color instead of multiplying with it; only alpha
            // is combined.
            GUI.color = new Color(color.r, color.g, color.b, color.a * prev.a);
            GUI.DrawTexture(r, _glow);
            GUI.color = prev;
        }

        public static void Icon(Rect r, Texture texture, float alpha = 1f)
        {
            if (!Repaint || texture == null) { return; }
            Color prev = GUI.color;
            GUI.color = new Color(prev.r, prev.g, prev.b, prev.a * alpha);
            // Only alpha is scaled; the texture is stretched to fill r and alpha-blended.
            GUI.DrawTexture(r, texture, ScaleMode.StretchToFill, true);
            GUI.color = prev;
        }

        // Centraliza e escala o sprite dentro da area mantendo a proporcao.
        public static void Sprite(Rect r, Sprite sprite, float alpha = 1f)
        {
            if (!Repaint || sprite == null || sprite.texture == null) { return; }
            Rect s = sprite.textureRect;
            Texture2D tex = sprite.texture;
            // textureRect is in atlas pixels; dividing by the texture size gives the normalised UV
            // rect DrawTextureWithTexCoords expects.
            var uv = new Rect(s.x / tex.width, s.y / tex.height, s.width / tex.width, s.height / tex.height);
            // Uniform scale that fits both axes; Max(1, …) prevents dividing by zero for an empty
            // sprite. A 32x16 sprite in a 64x64 area gets k = min(2, 4) = 2, so it is drawn 64x32,
            // centred 16 px down.
            float k = Mathf.Min(r.width / Mathf.Max(1f, s.width), r.height / Mathf.Max(1f, s.height));
            float w = s.width * k, h = s.height * k;
            Color prev = GUI.color;
            GUI.color = new Color(prev.r, prev.g, prev.b, prev.a * alpha);
            GUI.DrawTextureWithTexCoords(new Rect(r.x + (r.width - w) / 2f, r.y + (r.height - h) / 2f, w, h),
                tex, uv, true);
            GUI.color = prev;
        }

        // Barra de progresso, com rotulo opcional por cima.
        public static void Bar(Rect r, float fill, Color color, string label, GUIStyle style = null)
        {
            EnsureTextures();
            Inset(r); // trilho da barra
            // NaN counts as empty, and any other value is clamped to 0–1.
            float f = Mathf.Clamp01(float.IsNaN(fill) ? 0f : fill);
            // 3 px in from each side, so the fill stays inside the inset's rim.
            Rect inner = new Rect(r.x + 3f, r.y + 3f, r.width - 6f, r.height - 6f);
            if (f > 0f)
            {
                // Any non-zero fill is at least 3 px wide so it stays visible, but never wider
                // than the track: with an inner width of 200 and f = 0.01, 2 px becomes 3.
                Draw(new Rect(inner.x, inner.y, Mathf.Min(inner.width, Mathf.Max(3f, inner.width * f)), inner.height),
                    _barFill, color);
            }
            if (!string.IsNullOrEmpty(label))
            {
                // Raised 1 px and centred; the anchor overload restores the style's alignment
                // afterwards.
                Label(new Rect(r.x, r.y - 1f, r.width, r.height), label, style ?? Tiny, Text,
                    TextAnchor.MiddleCenter, true);
            }
        }

        // Caixinha com a marcacao do check.
        public static void Check(Rect r, bool on, float hover = 0f)
        {
            Inset(r);
            // hover is the eased 0–1 amount from RowButton or HoverAmount, and scales the
            // highlight from nothing to 12% alpha.
            if (hover > 0.01f)
            {
                // Realce claro sobre a cavidade ao passar o mouse.
                Solid(new Rect(r.x + 2, r.y + 2, r.width - 4, r.height - 4),
                    new Color(1f, 0.9f, 0.6f, 0.12f * hover));
            }
            if (!on || !Repaint) { return; }

            // Marca de check verde em blocos.
            float s = r.width / 8f;
            var green = new Color(0.62f, 0.9f, 0.55f, 1f);
            Solid(new Rect(r.x + s * 1.6f, r.y + s * 3.6f, s * 1.4f, s * 1.4f), green);
            Solid(new Rect(r.x + s * 2.6f, r.y + s * 4.6f, s * 1.4f, s * 1.4f), green);
            Solid(new Rect(r.x + s * 3.6f, r.y + s * 3.6f, s * 1.4f, s * 1.4f), green);
            Solid(new Rect(r.x + s * 4.6f, r.y + s * 2.4f, s * 1.4f, s * 1.4f), green);
            Solid(new Rect(r.x + s * 5.4f, r.y + s * 1.4f, s * 1.4f, s * 1.4f), green);
        }

        public static void Label(Rect r, string text, GUIStyle style, Color color, bool shadow = true)
        {
            if (!Repaint || string.IsNullOrEmpty(text) || style == null) { return; }
            Color prev = GUI.color;
            if (shadow)
            {
                // The shadow is offset 1 px right and 2 px down, in 80% black that fades with the
                // text colour and the current alpha.
                GUI.color = new Color(0f, 0f, 0f, 0.8f * color.a * prev.a);
                GUI.Label(new Rect(r.x + 1, r.y + 2, r.width, r.height), text, style);
            }
            // The styles' text is white, so this product of colour and GUI.color is the visible
            // text colour.
            GUI.color = new Color(color.r * prev.r, color.g * prev.g, color.b * prev.b, color.a * prev.a);
            GUI.Label(r, text, style);
            GUI.color = prev;
        }

        public static void Label(Rect r, string text, GUIStyle style, Color color, TextAnchor anchor, bool shadow = true)
        {
            if (style == null) { return; }
            TextAnchor prev = style.alignment;
            // The styles are shared statics, so alignment is changed only for this call and
            // restored at once.
            style.alignment = anchor;
            Label(r, text, style, color, shadow);
            style.alignment = prev;
        }

        // Texto com borda preta em 8 direcoes (leitura garantida sobre o jogo).
        private static readonly Vector2[] OutlineOffsets =
        {
            new Vector2(-1, 0), new Vector2(1, 0), new Vector2(0, -1), new Vector2(0, 1),
            new Vector2(-0.7f, -0.7f), new Vector2(0.7f, -0.7f), new Vector2(-0.7f, 0.7f), new Vector2(0.7f, 0.7f)
        };

        public static void Outlined(Rect r, string text, GUIStyle style, Color color, float thickness = 2f)
        {
            if (!Repaint || string.IsNullOrEmpty(text) || style == null) { return; }
            Color prev = GUI.color;
            // The outline alpha follows the text alpha; its RGB is black whatever GUI.color is.
            GUI.color = new Color(0f, 0f, 0f, color.a * prev.a);
            for (int i = 0; i < OutlineOffsets.Length; i++)
            {
                // Eight copies are offset by thickness, with diagonals at 0.7 so the ring is
                // roughly round; the default 2 gives eight outline draws plus the text.
                Vector2 o = OutlineOffsets[i] * thickness;
                GUI.Label(new Rect(r.x + o.x, r.y + o.y, r.width, r.height), text, style);
            }
            // As in Glow, the colour replaces the GUI.color RGB, and only alpha is multiplied.
            GUI.color = new Color(color.r, color.g, color.b, color.a * prev.a);
            GUI.Label(r, text, style);
            GUI.color = prev;
        }

        public static void Outlined(Rect r, string text, GUIStyle style, Color color, TextAnchor anchor, float thickness = 2f)
        {
            if (style == null) { return; }
            TextAnchor prev = style.alignment;
            style.alignment = anchor;
            Outlined(r, text, style, color, thickness);
            style.alignment = prev;
        }

        public static bool MouseOver(Rect r)
        {
            // Compares against the current event's mouse position, in the same GUI space as r.
            return r.Contains(Event.current.mousePosition);
        }

        // Transicoes de hover: intensidades guardadas pela posicao do retangulo.
        private static readonly Dictionary<int, float> HoverAmounts = new Dictionary<int, float>();

        private static float HoverAmount(Rect r, bool hover)
        {
            // The key comes from the truncated x, y and width, so rects that differ only in height
            // or by fractions of a pixel share one entry.
            int key = (int)r.x * 73856093 ^ (int)r.y * 19349663 ^ (int)r.width * 83492791;
            float value;
            // A missing key leaves value at 0, so a new rect starts unlit.
            HoverAmounts.TryGetValue(key, out value);
            // Moves at 9 units per second, with the frame time capped at 0.1 s so a hitch jumps at
            // most 0.9. At 60 fps the step is about 0.15, so a full fade takes roughly seven
            // frames.
            value = Mathf.MoveTowards(value, hover ? 1f : 0f, Mathf.Min(0.1f, Time.unscaledDeltaTime) * 9f);
            // Past 256 entries everything is cleared, and all fades restart from 0.
            if (HoverAmounts.Count > 256) { HoverAmounts.Clear(); }
            HoverAmounts[key] = value;
            return value;
        }

        /// <summary>
        /// Shared hint for GetControlID in both Button and RowButton.
        /// </summary>
        private static readonly int ButtonHash = "ChestFinderUiButton".GetHashCode();

        // Botao do mod (dispara no mouse-up, so com o mouse ainda sobre ele).
        public static bool Button(Rect r, string text, ButtonKind kind)
        {
            EnsureTextures();

            // IMGUI matches ids by call order, so each frame must call this control in the same
            // order for every event type, or clicks land on the wrong id.
            int id = GUIUtility.GetControlID(ButtonHash, FocusType.Passive, r);
            Event e = Event.current;
            bool over = MouseOver(r);
            bool clicked = false;

            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    // Only the left button captures the mouse; Use marks the event handled so
                    // controls drawn later ignore it.
                    if (over && e.button == 0)
                    {
                        GUIUtility.hotControl = id;
                        e.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    // Drags are consumed while this button holds the mouse.
                    if (GUIUtility.hotControl == id) { e.Use(); }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        e.Use();
                        // Releasing anywhere frees the mouse, but a click is reported only when
                        // the pointer is still over the button.
                        clicked = over;
                    }
                    break;
                case EventType.Repaint:
                    // The pressed look shows only while held with the pointer over it; dragging
                    // off shows the normal face until the pointer returns.
                    bool pressed = GUIUtility.hotControl == id && over;
                    // Lights up when hovered while no control holds the mouse, or while pressed,
                    // so buttons stay dark during another control's drag.
                    float h = HoverAmount(r, (over && GUIUtility.hotControl == 0) || pressed);
                    // Out-of-range kinds are clamped to the first or last variant.
                    int v = Mathf.Clamp((int)kind, 0, ButtonNormal.Length - 1);

                    if (pressed)
                    {
                        Draw(r, ButtonPressed[v]);
                    }
                    else
                    {
                        if (h > 0.01f)
                        {
                            // pulse swings between 0.7 and 1.0 about once a second (6 rad/s).
                            float pulse = 0.85f + 0.15f * Mathf.Sin(Time.unscaledTime * 6f);
                            // The glow rect extends 18 px to each side, 16 px above and 18 px
                            // below.
                            Glow(new Rect(r.x - 18, r.y - 16, r.width + 36, r.height + 34),
                                new Color(1f, 0.85f, 0.45f, 0.28f * h * pulse));
                        }

                        Draw(r, ButtonNormal[v]);
                        // The hover texture fades in over the normal one with h as its alpha.
                        if (h > 0.01f) { Draw(r, ButtonHover[v], new Color(1f, 1f, 1f, h)); }
                    }

                    // The caption rect is 12 px shorter and 3 px lower, and moves 3 px more when
                    // pressed so the text follows the sunken face. Body is null until EnsureStyles
                    // runs, and then no caption is drawn.
                    Label(new Rect(r.x, r.y + 3f + (pressed ? 3f : 0f), r.width, r.height - 12f),
                        text, Body, Text, TextAnchor.MiddleCenter, true);
                    break;
            }

            return clicked;
        }

        // Linha de item sem caixa (clique + destaque de fundo ao passar o mouse).
        public static bool RowButton(Rect r, out float hover)
        {
            // Follows the same capture-and-release steps as Button, but has no MouseDrag case and
            // draws no face.
            int id = GUIUtility.GetControlID(ButtonHash, FocusType.Passive, r);
            Event e = Event.current;
            bool over = MouseOver(r);
            bool clicked = false;

            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (over && e.button == 0)
                    {
                        GUIUtility.hotControl = id;
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        e.Use();
                        clicked = over;
                    }
                    break;
            }

            // Updated only on Repaint, so on other events the out value is 0.
            hover = Repaint ? HoverAmount(r, over) : 0f;
            if (hover > 0.01f)
            {
                // The highlight reaches only 7% alpha at full hover.
                Solid(r, new Color(1f, 0.88f, 0.55f, 0.07f * hover));
            }

            return clicked;
        }

        // Garantia contra travamento: limpa o mouse preso caso o MouseUp tenha se perdido.
        public static void ReleaseMouseCapture()
        {
            // Clears whichever control holds the mouse, including controls outside this class.
            if (GUIUtility.hotControl != 0)
            {
                GUIUtility.hotControl = 0;
            }
        }

        // Falhas de renderizacao nao podem repetir dezenas de vezes por segundo.
        private static float _nextLog;

        public static void LogOnce(string what, Exception ex)
        {
            // One throttle covers every caller, so after a warning all other errors are dropped
            // for the next 10 s, whatever their label.
            if (Time.unscaledTime < _nextLog) { return; }
            _nextLog = Time.unscaledTime + 10f;
            // Logs the message only, without the stack trace.
            Plugin.Log.LogWarning("ChestFinder: erro na interface (" + what + "): " + ex.Message);
        }
    }
}
