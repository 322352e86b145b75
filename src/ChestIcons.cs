/*
 * Builds and caches small pixel-art chest icons whose metal bands take the colour of a weapon
 * rarity, with a sword or book badge for the chest kind. Get looks a rarity/kind pair up in a
 * static cache and calls Build only on a miss. Build clears a 22×22 texture, then calls Draw once
 * for the chest art and once more for the badge, when there is one. Each Draw call maps the
 * characters of a string grid to colours through a palette lambda. KindOf reads a TreasureChest's
 * object name or carriable id to pick the kind passed to Get.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChestFinder
{
    // Ícones do baú desenhados por pixel art na CPU (SetPixel numa textura pequena).
    //
    // Texturas criadas por nós levam hideFlags = HideAndDontSave (que inclui DontUnloadUnusedAsset):
    // sem isso, o Resources.UnloadUnusedAssets das trocas de cena as descarta e o ícone vira magenta.
    internal static class ChestIcons
    {
        /// <summary>
        /// Side of the square texture in pixels; Draw clips to it and flips rows against it.
        /// </summary>
        private const int CanvasSize = 22;

        /// <summary>
        /// One texture per rarity/kind pair. These textures are never destroyed here, so the cache
        /// owns them for the whole session.
        /// </summary>
        static readonly Dictionary<int, Texture2D> Cache = new Dictionary<int, Texture2D>();

        /// <summary>Textura do ícone de um baú: a cor segue a raridade da arma (cinza comum → âmbar lendária).</summary>
        public static Texture2D Get(Rarity? rarity, ChestKind kind)
        {
            // A missing rarity uses 9 in the tens place, so it gets its own slot. For example,
            // rarity value 2 with kind value 1 gives key 21, and no rarity with kind value 1 gives
            // 91.
            int key = (rarity.HasValue ? (int)rarity.Value : 9) * 10 + (int)kind;
            Texture2D tex;
            // Unity's overloaded null check is also true for a destroyed texture, so a cached
            // entry that Unity destroyed gets rebuilt instead of being returned.
            if (Cache.TryGetValue(key, out tex) && tex != null) return tex;

            tex = Build(MetalColor(rarity), kind);
            Cache[key] = tex;
            return tex;
        }

        /// <summary>Tipo do baú pelo nome do objeto ou pelo SyncCarriableID.</summary>
        public static ChestKind KindOf(TreasureChest chest)
        {
            string name = chest.gameObject.name;
            // A null id becomes empty so the IndexOf call below cannot throw.
            string id = chest.SyncCarriableID ?? "";
            // The upgrade test runs first, so an object whose name contains both "Upgrade" and
            // "Treasure_Chest" counts as Tomes.
            if (name.IndexOf("Upgrade", StringComparison.OrdinalIgnoreCase) >= 0
                || id.IndexOf("UPGRADE", StringComparison.OrdinalIgnoreCase) >= 0)
                return ChestKind.Tomes;
            if (name.IndexOf("Treasure_Chest", StringComparison.OrdinalIgnoreCase) >= 0) return ChestKind.Items;
            return ChestKind.Unknown;
        }

        public static Color MetalColor(Rarity? rarity)
        {
            if (rarity.HasValue)
            {
                switch (rarity.Value)
                {
                    case Rarity.Common:    return Hex(184, 188, 196);
                    case Rarity.Uncommon:  return Hex( 92, 214,  92);
                    case Rarity.Rare:      return Hex( 76, 154, 255);
                    case Rarity.Epic:      return Hex(184, 102, 255);
                    case Rarity.Legendary: return Hex(255, 184,  38);
                }
            }
            // Also reached for any enum value the switch does not list.
            return Hex(242, 192, 64); // raridade desconhecida
        }

        // Baú: corpo de madeira com as faixas metálicas na cor da raridade.
        static readonly string[] ChestPixels =
        {
            "................",
            "...OOOOOOOOOO...",
            "..OHHMHHHHMHHO..",
            ".OHWWMWWWWMWWHO.",
            ".OWWWMWWWWMWWWO.",
            ".OwwwmwwwwmwwwO.",
            "OMMMMMLLLLMMMMMO",
            "OmmmmmLKKLmmmmmO",
            "OWWWWMLLLLMWWWWO",
            "OHWWWMWWWWMWWWHO",
            "OWWWWMWWWWMWWWWO",
            "OwWWWMWWWWMWWWwO",
            "OwwwwmwwwwmwwwwO",
            "OMMMMMMMMMMMMMMO",
            "OOOOOOOOOOOOOOOO",
            "................",
        };

        // Espada (canto inferior direito): lâmina + guarda + cabo.
        static readonly string[] SwordPixels =
        {
            "......OOO.",
            ".....OSSO.",
            "....OSSO..",
            "...OSSO...",
            "O.OSSO....",
            "OOSSO.....",
            ".OGGO.....",
            "OHOOGO....",
            "OHO.OO....",
            ".O........",
        };

        // Tomo (canto inferior direito): capa roxa + lombada clara.
        static readonly string[] BookPixels =
        {
            ".OOOOOOOO.",
            "OBBBBBBPPO",
            "OBBYYBBPPO",
            "OBYBBYBPPO",
            "OBBYYBBPPO",
            "OBBBBBBPPO",
            "OBBBBBBPPO",
            "ObbbbbbPPO",
            "OOOOOOOOOO",
            "..........",
        };

        static readonly Color Outline = Hex(36, 22, 14);

        /// <summary>
        /// Paints one string grid with its top-left corner at (x, y), counting y downward from the
        /// top of the canvas. A null from the palette leaves the pixel as it is, so '.' cells stay
        /// transparent.
        /// </summary>
        static void Draw(Texture2D tex, string[] rows, int x, int y, Func<char, Color?> palette)
        {
            for (int r = 0; r < rows.Length; r++)
            {
                string row = rows[r];
                for (int c = 0; c < row.Length; c++)
                {
                    Color? col = palette(row[c]);
                    if (!col.HasValue) continue;
                    int px = x + c;
                    // Grid row 0 is the top, but texture y runs upward, so rows are flipped. For
                    // the chest drawn at y = 2, row 0 lands on py = 21 - 2 = 19.
                    int py = (CanvasSize - 1) - (y + r);
                    // Out-of-canvas pixels are dropped rather than wrapped. The 10×10 badges at
                    // (12, 12) fill columns 12–21 and py 9–0, which is exactly the canvas corner.
                    if (px >= 0 && px < CanvasSize && py >= 0 && py < CanvasSize)
                        tex.SetPixel(px, py, col.Value);
                }
            }
        }

        static Texture2D Build(Color metal, ChestKind kind)
        {
            // Band shadow is the metal colour at 60% brightness, always opaque.
            Color metalDark = new Color(metal.r * 0.6f, metal.g * 0.6f, metal.b * 0.6f, 1f);

            var tex = new Texture2D(CanvasSize, CanvasSize, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.HideAndDontSave;
            tex.name = "ChestFinder_ChestIcon";

            // A freshly allocated Color array is all (0,0,0,0), so this makes every pixel
            // transparent before any art is drawn.
            var clear = new Color[CanvasSize * CanvasSize];
            tex.SetPixels(clear);

            // The chest goes first, so the badge drawn after it overwrites the chest's lower-right
            // pixels.
            Draw(tex, ChestPixels, 0, 2, ch =>
            {
                switch (ch)
                {
                    case 'O': return Outline;
                    case 'H': return Hex(192, 132, 72);   // borda (marrom claro)
                    case 'W': return Hex(150, 94, 46);    // madeira clara
                    case 'w': return Hex(106, 64, 30);    // madeira escura
                    case 'M': return metal;               // faixas metálicas
                    case 'm': return metalDark;           // sombra das faixas
                    case 'L': return Hex(255, 240, 176);  // fecho dourado
                    case 'K': return Hex(32, 20, 8);      // furo da fechadura
                }
                return null;
            });

            // Unknown kinds get the bare chest with no badge.
            if (kind == ChestKind.Items)
            {
                Draw(tex, SwordPixels, 12, 12, ch =>
                {
                    switch (ch)
                    {
                        case 'O': return Outline;
                        case 'S': return Hex(232, 236, 242);
                        case 'G': return Hex(255, 200, 58);
                        case 'H': return Hex(192, 132, 72);
                    }
                    return null;
                });
            }
            else if (kind == ChestKind.Tomes)
            {
                Draw(tex, BookPixels, 12, 12, ch =>
                {
                    switch (ch)
                    {
                        case 'O': return Outline;
                        case 'B': return Hex(138, 60, 200);
                        case 'b': return Hex(94, 38, 138);
                        case 'Y': return Hex(255, 216, 80);
                        case 'P': return Hex(244, 236, 216);
                    }
                    return null;
                });
            }

            // Uploads the SetPixel changes to the GPU. Without this call the icon would not show
            // the drawn pixels. The texture stays CPU-readable.
            tex.Apply(updateMipmaps: false, makeNoLongerReadable: false);
            return tex;
        }

        /// <summary>
        /// Converts 0–255 channels to Unity's 0–1 range, fully opaque.
        /// </summary>
        static Color Hex(byte r, byte g, byte b) => new Color(r / 255f, g / 255f, b / 255f, 1f);
    }
}
