/*
 * Registers the plugin with BepInEx, exposes its logger to other classes and attaches the overlay
 * component when it loads. The rest are shared constants and localized labels.
 */
using BepInEx;
using BepInEx.Logging;
using UnityEngine;

namespace ChestFinder;

[BepInPlugin("tordania.stonewards.chestfinder", "ChestFinder", "1.3.0")]
public class Plugin : BaseUnityPlugin
{
    internal static ManualLogSource Log = null!;
    // Tecla unica: toque curto liga e desliga a mascara, segurar abre o painel.
    internal const KeyCode ToggleKey = KeyCode.F6;
    /// <summary>
    /// These labels are properties rather than fields, so each read picks up the current language.
    /// </summary>
    internal static string EntranceLabel => Catedral.Lang.T("Entrada", "Entrance");
    internal static string DownLabel => Catedral.Lang.T("caído", "down");

    internal const float HoldToOpenPanel = 0.5f; // apertado mais que isso e o painel, nao a mascara
    internal const float RangeMultiplier = 1f;
    internal const float IconSize = 32f;
    internal const bool ShowRarity = true;
    internal const bool HideWhenCursorVisible = true;
    internal const bool ShowContentBadge = true;
    internal const int MaxWeaponIcons = 6;
    internal static readonly Color LoreColor = new(0.95f, 0.91f, 0.78f);
    internal static readonly Color PetColor = new(1f, 0.72f, 0.42f);

    private void Awake()
    {
        // Log must be set before AddComponent, because Unity runs the new component's Awake
        // immediately and it may use Plugin.Log.
        Log = Logger;
        gameObject.AddComponent<ChestFinderOverlay>();
        Log.LogInfo($"ChestFinder v1.3.0 carregado. {ToggleKey}: toque liga/desliga, segurar abre o painel.");
    }
}
