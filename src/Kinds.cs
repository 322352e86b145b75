namespace ChestFinder
{
    /// <summary>
    /// IconToggles indexes its arrays by this, so the order is the order of its keys.
    /// </summary>
    internal enum IconKind { Chests, CaveEntrance, Players, Pets, Lore, Weapons }

    // Conteúdo do baú, que decide o selo do ícone.
    internal enum ChestKind { Unknown, Items = 1, Tomes }

    /// <summary>
    /// Indexes MarkerIcons.WeaponArt: sword, bow, parchment, pickaxe.
    /// </summary>
    internal enum WeaponLook { Melee, Ranged, Parchment, Pickaxe }

    /// <summary>
    /// Indexes UI.cs's button variants: green, red, slate.
    /// </summary>
    internal enum ButtonKind { Green, Red, Dark }
}
