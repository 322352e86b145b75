/*
 * Builds 16×16 pixel-art marker textures from text art, where each art is a palette string plus
 * rows of letters. Palette parses the colours and Build paints the letters into a texture. Class,
 * pet and note icons are built on first use and kept in fields. Weapon icons take their metal
 * letters from ChestIcons.MetalColor for the rarity and are cached per shape and rarity. LookOf
 * picks one of the four weapon shapes from a weapon's type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChestFinder;

internal static class MarkerIcons
{
    /// <summary>
    /// Side of every texture in pixels; it is also the multiplier for the shape in the weapon cache
    /// key.
    /// </summary>
    private const int Size = 16;

    // Uma por classe + 1 desconhecida; paleta na primeira linha.
    private static readonly (string Pal, string[] Rows)[] ClassArt =
    {
        ("O:24160E S:E8B890 K:201408 M:8A5A3A H:B8BCC4 h:E4E8EE R:D23A33 B:4A6A9A b:32496C", new[] {".......RR.......", "......ORRO......", "....OOOhhOOO....", "...OhHHHHHHhO...", "...OHHHHHHHHO...", "..OOOOOOOOOOOO..", "...OSSSSSSSSO...", "...OSKSSSSKSO...", "...OSSSSSSSSO...", "...OSSSMMSSSO...", "....OSSSSSSO....", ".....OOOOOO.....", "...OBBBBBBBBO...", "..OBBBBBBBBBBO..", "..ObBBBBBBBBbO..", "..OOOOOOOOOOOO.."}),
        ("O:24160E S:E8B890 K:201408 M:8A5A3A H:3E7A46 Y:F2E2A0 B:6B4A2A b:4A321B", new[] {"................", "...........OYO..", "....OOOOOO.OYO..", "...OHHHHHHOYO...", "...OHHHHHHHO....", "..OHHHHHHHHHO...", "..OHOSSSSSSHO...", "..OHOSKSSKSHO...", "..OHOSSSSSSHO...", "...OSSSMMSSSO...", "....OSSSSSSO....", ".....OOOOOO.....", "...OBBBBBBBBO...", "..OBBBBBBBBBBO..", "..ObBBBBBBBBbO..", "..OOOOOOOOOOOO.."}),
        ("O:24160E S:E8B890 K:201408 M:8A5A3A H:8A5A22 Y:FFE066 B:5A6068 b:3C4148", new[] {"................", "................", "....OOOOOOOO....", "...OHHHHHHHHO...", "..OYOHHHHHHHO...", "..OOOOOOOOOOOO..", "...OSSSSSSSSO...", "...OSKSSSSKSO...", "...OSSSSSSSSO...", "...OSSSMMSSSO...", "....OSSSSSSO....", ".....OOOOOO.....", "...OBBBBBBBBO...", "..OBBBBBBBBBBO..", "..ObBBBBBBBBbO..", "..OOOOOOOOOOOO.."}),
        ("O:24160E S:E8B890 K:201408 M:2E3444 H:3A3F52 B:24283A b:181B28", new[] {"................", "....OOOOOOOO....", "...OHHHHHHHHO...", "..OHHHHHHHHHHO..", "..OHHHHHHHHHHO..", "..OHOOOOOOOOHO..", "..OHOSSSSSSOHO..", "..OHOSKSSKSOHO..", "..OHOMMMMMMOHO..", "...OOMMMMMMOO...", "....OMMMMMMO....", ".....OOOOOO.....", "...OBBBBBBBBO...", "..OBBBBBBBBBBO..", "..ObBBBBBBBBbO..", "..OOOOOOOOOOOO.."}),
        ("O:24160E S:E8B890 K:201408 M:8A5A3A H:C8442E G:3A3F4E W:D8E4F0 B:7A5A38 b:513A22", new[] {"................", "................", "....OOOOOOOO....", "...OHHHHHHHHO...", "...OHHHHHHHHO...", "..OOOOOOOOOOOO..", "...OGGGGGGGGO...", "...OGWKGGKWGO...", "...OSSSSSSSSO...", "...OSSSMMSSSO...", "....OSSSSSSO....", ".....OOOOOO.....", "...OBBBBBBBBO...", "..OBBBBBBBBBBO..", "..ObBBBBBBBBbO..", "..OOOOOOOOOOOO.."}),
        ("O:24160E S:E8B890 K:201408 M:8A5A3A H:6B4A2A h:8C6538 B:3E5C3A b:2A4028", new[] {"................", "................", ".....OOOOOO.....", "....OHHHHHHO....", "....OhHHHHhO....", ".OOOOOOOOOOOOOO.", "...OSSSSSSSSO...", "...OSKSSSSKSO...", "...OSSSSSSSSO...", "...OSSSMMSSSO...", "....OSSSSSSO....", ".....OOOOOO.....", "...OBBBBBBBBO...", "..OBBBBBBBBBBO..", "..ObBBBBBBBBbO..", "..OOOOOOOOOOOO.."}),
        ("O:24160E S:E8B890 K:201408 M:8A5A3A H:4A3A8C Y:FFD84A B:3A2E6E b:271E4C", new[] {".......OO.......", "......OHHO......", ".....OHYHHO.....", "....OHHHHHHO....", "..OOHHHHHHHHOO..", "..OOOOOOOOOOOO..", "...OSSSSSSSSO...", "...OSKSSSSKSO...", "...OSSSSSSSSO...", "...OSSSMMSSSO...", "....OSSSSSSO....", ".....OOOOOO.....", "...OBBBBBBBBO...", "..OBBBBBBBBBBO..", "..ObBBBBBBBBbO..", "..OOOOOOOOOOOO.."}),
        ("O:24160E S:E8B890 K:201408 M:8A5A3A H:E4E0D2 Y:E8B430 B:C8C0AC b:9A9382", new[] {"................", "....OOOOOOOO....", "...OHHHYYHHHO...", "..OHHHYYYYHHHO..", "..OHHHHYYHHHHO..", "..OOOOOOOOOOOO..", "...OSSSSSSSSO...", "...OSKSSSSKSO...", "...OSSSSSSSSO...", "...OSSSMMSSSO...", "....OSSSSSSO....", ".....OOOOOO.....", "...OBBBBBBBBO...", "..OBBBBBBBBBBO..", "..ObBBBBBBBBbO..", "..OOOOOOOOOOOO.."}),
    };

    /// <summary>
    /// Used for any PlayerClass value outside the ClassArt range; its texture lives in the extra
    /// last slot of ClassIcons.
    /// </summary>
    private static readonly (string Pal, string[] Rows) UnknownClassArt = ("O:24160E S:E8B890 K:201408 M:8A5A3A B:5A6068 b:3C4148", new[] {"................", "................", "....OOOOOOOO....", "...OSSSSSSSSO...", "...OSSSSSSSSO...", "...OSSSSSSSSO...", "...OSSSSSSSSO...", "...OSKSSSSKSO...", "...OSSSSSSSSO...", "...OSSSMMSSSO...", "....OSSSSSSO....", ".....OOOOOO.....", "...OBBBBBBBBO...", "..OBBBBBBBBBBO..", "..ObBBBBBBBBbO..", "..OOOOOOOOOOOO.."});

    private static readonly (string Pal, string[] Rows) PetArt = ("O:24160E E:B87438 e:8A5222 F:D9924C K:201408 N:3A2418 T:E86A78", new[] {"................", "..OO........OO..", ".OEEO......OEEO.", ".OEeEO....OEeEO.", ".OEeeEOOOOEeeEO.", "..OEEFFFFFFEEO..", "...OFFFFFFFFO...", "...OFKFFFFKFO...", "...OFFFFFFFFO...", "...OFFFNNFFFO...", "....OFFNNFFO....", "....OFTTTTFO....", ".....OFFFFO.....", "......OOOO......", "................", "................"});
    // Nota do painel.
    private static readonly (string Pal, string[] Rows) NoteArt = ("O:24160E P:F2E8CE L:8A7A54 w:B5452E Y:E8B430", new[] {"................", "....O.O.O.O.....", "...OOOOOOOOOO...", "...OwwwwwwwwO...", "...OPPPPPPPPO...", "...OPLLLLLLPO...", "...OPPPPPPPPO...", "...OPLLLLLLPO...", "...OPPPPPPPPO...", "...OPLLLLLLPO...", "...OPPPPPPPPO...", "...OPLLLLPPPO...", "...OPPPPPPYPO...", "...OOOOOOOOOO...", "................", "................"});

    // Quatro formas de arma; a cor do metal sai da raridade. Paleta na primeira linha.
    private static readonly (string Pal, string[] Rows)[] WeaponArt =
    {
        ("O:24160E G:FFC83A H:C08448", new[] {"..............O.", ".............OMO", "............OMMO", "...........OMMO.", "..........OMMO..", ".........OMMO...", "........OMMO....", ".......OMMO.....", "......OMMO......", ".....OMMO.......", "....OMMO........", "..OOGOO.........", ".OGGGO..........", "OHOGO...........", "OHO.O...........", ".O..............", }), // espada
        ("O:24160E S:E8E4D0", new[] {".......OOO......", "......OMMMO.....", ".....OMMOOO.....", ".....OMO..S.....", "....OMO...S.....", "....OMO...S.....", "....OMO...S.....", "....OMO...S.....", "....OMO...S.....", "....OMO...S.....", "....OMO...S.....", ".....OMO..S.....", ".....OMMOOO.....", "......OMMMO.....", ".......OOO......", "................", }), // arco
        ("O:24160E P:F2E8CE L:8A7A54", new[] {"................", "..OOOOOOOOOOOO..", ".OmmOPPPPPPOmmO.", ".OmmOPLLLLPOmmO.", ".OmmOPPPPPPOmmO.", ".OmmOPLLLLPOmmO.", ".OmmOPPPPPPOmmO.", ".OmmOPLLLLPOmmO.", ".OmmOPPPPPPOmmO.", ".OmmOPLLLLPOmmO.", ".OmmOPPPPPPOmmO.", "..OOOOOOOOOOOO..", "................", "................", "................", "................", }), // pergaminho
        ("O:24160E H:8A5A22", new[] {"................", "................", "...OOOOOOOOOO...", "..OMMMMMMMMMMO..", ".OMMOOOOOOOOMMO.", "OMMO..OHHO..OMMO", "OMO...OHHO...OMO", "OO....OHHO....OO", "......OHHO......", "......OHHO......", "......OHHO......", "......OHHO......", "......OHHO......", "......OHHO......", ".......OO.......", "................", }), // picareta
    };

    /// <summary>
    /// There are eight class slots plus one last slot for the unknown-class icon. Entries start
    /// null and Class fills them lazily.
    /// </summary>
    private static readonly Texture2D[] ClassIcons = new Texture2D[ClassArt.Length + 1];
    private static readonly Dictionary<int, Texture2D> WeaponCache = new();
    private static Texture2D? _pet;
    private static Texture2D? _note;

    public static Texture2D Class(PlayerClass playerClass)
    {
        // For example, a value of 3 is within the eight class arts and uses slot 3, while 8 or -1
        // fall back to slot 8, the unknown-class icon.
        var row = (int)playerClass;
        var known = row >= 0 && row < ClassArt.Length;
        var index = known ? row : ClassArt.Length;
        // Unity's == reports a destroyed texture as null, so a destroyed icon is rebuilt here
        // instead of being returned.
        if (ClassIcons[index] != null)
            return ClassIcons[index];
        var art = known ? ClassArt[row] : UnknownClassArt;
        // The assignment yields the new texture, so the slot is filled and returned in one step.
        return ClassIcons[index] = Build(art.Rows, Palette(art.Pal), $"ChestFinder_Class{index}");
    }

    public static Texture2D Pet()
    {
        if (_pet == null)
            _pet = Build(PetArt.Rows, Palette(PetArt.Pal), "ChestFinder_Pet");
        return _pet;
    }

    public static Texture2D Note()
    {
        if (_note == null)
            _note = Build(NoteArt.Rows, Palette(NoteArt.Pal), "ChestFinder_Note");
        return _note;
    }

    public static Texture2D Weapon(WeaponLook look, Rarity? rarity)
    {
        // Uma textura por forma e raridade; 9 quando nao ha raridade.
        var key = (int)look * Size + (rarity.HasValue ? (int)rarity.Value : 9);
        // For example, a look value of 2 with rarity value 3 gives 2 * 16 + 3 = 35, and with no
        // rarity gives 2 * 16 + 9 = 41. Keys stay distinct while rarity values stay below 16. The
        // extra null check rebuilds a cached texture that Unity has destroyed.
        if (WeaponCache.TryGetValue(key, out var cached) && cached != null)
            return cached;
        // The look's integer value indexes the four shapes directly, so it must fall within 0..3.
        var art = WeaponArt[(int)look];
        // Palette returns a fresh dictionary, so writing M and m below changes no other icon's
        // colours.
        var palette = Palette(art.Pal);
        var metal = ChestIcons.MetalColor(rarity);
        // The weapon palettes leave M and m undefined. The metal colour and its shade at 60% of
        // each channel come only from here; without these lines those pixels would stay
        // transparent.
        palette['M'] = metal;
        palette['m'] = new Color(metal.r * 0.6f, metal.g * 0.6f, metal.b * 0.6f, 1f);
        var tex = Build(art.Rows, palette, $"ChestFinder_Weapon{key}");
        WeaponCache[key] = tex;
        return tex;
    }

    /// <summary>
    /// A null weapon, and any type other than Ranged, ParchmentLibrary or Pickaxe, gets the melee
    /// shape.
    /// </summary>
    public static WeaponLook LookOf(WeaponDataSO? weapon) => weapon == null
        ? WeaponLook.Melee
        : weapon.weaponType == WeaponDataSO.WeaponType.Ranged ? WeaponLook.Ranged
        : weapon.weaponType == WeaponDataSO.WeaponType.ParchmentLibrary ? WeaponLook.Parchment
        : weapon.weaponType == WeaponDataSO.WeaponType.Pickaxe ? WeaponLook.Pickaxe
        : WeaponLook.Melee;

    // Le a paleta: letra, dois pontos e cor em hexadecimal.
    private static Dictionary<char, Color> Palette(string text)
    {
        var palette = new Dictionary<char, Color>();
        foreach (var part in text.Split(' '))
        {
            // Skips any entry that is not exactly one letter, a colon and six characters. A
            // non-hex value there makes Convert throw, and a repeated letter keeps its later
            // colour.
            if (part.Length != 8 || part[1] != ':')
                continue;
            var value = Convert.ToInt32(part[2..], 16);
            // Shifting by 16 and 8 and masking with 0xFF extracts the red, green and blue bytes,
            // which are scaled to 0..1; alpha is always 1.
            palette[part[0]] = new Color((value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f, 1f);
        }
        return palette;
    }

    // Linha 0 e a de cima.
    private static Texture2D Build(string[] rows, Dictionary<char, Color> palette, string name)
    {
        // Point filtering keeps hard pixel edges when scaled and clamping stops edge bleeding.
        // HideAndDontSave keeps the texture out of saving and out of unused-asset unloading.
        var tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp,
            hideFlags = HideFlags.HideAndDontSave,
            name = name,
        };
        // Letters with no palette entry, such as '.', leave the default Color, which is fully
        // transparent.
        var pixels = new Color[Size * Size];
        // Rows or columns beyond 16 are ignored, and short art leaves the remaining pixels
        // transparent.
        for (var r = 0; r < rows.Length && r < Size; r++)
        {
            var row = rows[r];
            // SetPixels fills from the bottom row up, so text row r lands at texture row Size - 1
            // - r; for example, text row 0 becomes texture row 15.
            for (var c = 0; c < row.Length && c < Size; c++)
                if (palette.TryGetValue(row[c], out var color))
                    pixels[(Size - 1 - r) * Size + c] = color;
        }
        tex.SetPixels(pixels);
        // Uploads the pixels without rebuilding mipmaps; the second false keeps the texture
        // CPU-readable.
        tex.Apply(false, false);
        return tex;
    }
}
