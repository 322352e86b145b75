/*
 * Looks up item data by ID through the item manager and fetches localized rarity words, caching
 * both. The rarity cache is wiped whenever the language version changes.
 */
using System;
using System.Collections.Generic;

namespace ChestFinder;

// Consultas de item, com cache por ID.
internal static class ItemInfo
{
    private static readonly Dictionary<string, ItemDataSO?> Items = new();
    private static readonly string?[] RarityWords = new string[5];
    private static int _rarityLang = -1;

    public static ItemDataSO? Get(string? itemId)
    {
        if (string.IsNullOrEmpty(itemId))
            return null;
        // Only non-null results are stored, so an unknown ID is asked for again on every call. A
        // null manager returns null without caching anything.
        if (Items.TryGetValue(itemId, out var cached))
            return cached;
        if (ItemManager.Instance == null)
            return null;
        var data = ItemManager.Instance.GetItemDataSoByID(itemId);
        if (data != null)
            Items[itemId] = data;
        return data;
    }

    public static string? RarityWord(Rarity? rarity)
    {
        if (rarity is null)
            return null;
        var index = (int)rarity;
        if (index is < 0 or >= 5)
        {
            return null;
        }
        // When the current language version differs from the one the words were fetched under, all
        // five slots are cleared so the next lookups fetch words in the current language.
        if (_rarityLang != Catedral.Lang.Version) { _rarityLang = Catedral.Lang.Version; Array.Clear(RarityWords, 0, RarityWords.Length); }
        if (RarityWords[index] is not null)
            return RarityWords[index];
        try
        {
            var word = ItemDataSO.GetRarityLocalizedString(rarity.Value, false);
            if (!string.IsNullOrEmpty(word))
                RarityWords[index] = word;
            return word;
        }
        catch (Exception e) { Ui.LogOnce("palavra da raridade", e); return null; }
    }
}
