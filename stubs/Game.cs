// Stand-in for the game's own classes that ChestFinder reads (managers, player, items, chests,
// pets, lore logs, HUD compass, input state): only the members it uses, plus the plain fields a
// scene needs to set them. The managers make themselves Instance in Awake, as singletons do.
using System.Collections.Generic;
using UnityEngine;

public enum GameSceneType { Overworld }
public enum Rarity { Common, Uncommon, Rare, Epic, Legendary }
public enum PlayerClass { Default }

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public bool IsInitialized;
    public GameSceneType SceneType;
    public FirstPersonController LocalPlayer;
    private void Awake() => Instance = this;
}

public class FirstPersonController : MonoBehaviour
{
    /// <summary>Every player controller in the session, the local one included.</summary>
    public static readonly List<FirstPersonController> LocalPlayers = new List<FirstPersonController>();
    public PlayerStats PlayerStats;
    public PlayerEquipment PlayerEquipment;
    public PlayerClass playerClass;
    public string playerName;
    private void Awake() => LocalPlayers.Add(this);
}

public class Stat
{
    public float Value;
}

public class PlayerStats
{
    public Stat CompassRange = new Stat { Value = 1f };
    public bool isDead;
    public float NetworksyncMaxHealth;
    public float Health;
    public float GetCurrentHealth() => Health;
}

public class PlayerEquipment
{
    public string EquippedItemID;
    public string GetCurrentEquippedItemID() => EquippedItemID;
}

public class ItemDataSO : ScriptableObject
{
    private static readonly string[] WordsPt = { "Comum", "Incomum", "Raro", "Épico", "Lendário" };
    private static readonly string[] WordsEn = { "Common", "Uncommon", "Rare", "Epic", "Legendary" };
    public string ID;

    /// <summary>The rarity's name in the game's language; the stand-in has no rich text, so withColor changes nothing.</summary>
    public static string GetRarityLocalizedString(Rarity rarity, bool withColor) =>
        (Application.systemLanguage == SystemLanguage.Portuguese ? WordsPt : WordsEn)[(int)rarity];
}

public class WeaponDataSO : ItemDataSO
{
    public enum WeaponType { Melee, Ranged, ParchmentLibrary, Pickaxe }
    public Rarity Rarity;
    public WeaponType weaponType;
}

public class CarriableDataSO : ScriptableObject
{
    public string ID;
}

public class ChestDataSO : CarriableDataSO
{
    public Rarity Rarity;
}

public class ItemManager : MonoBehaviour
{
    public static ItemManager Instance;
    public readonly List<ItemDataSO> Items = new List<ItemDataSO>();
    public readonly List<CarriableDataSO> Carriables = new List<CarriableDataSO>();
    private void Awake() => Instance = this;
    public ItemDataSO GetItemDataSoByID(string id) => Items.Find(item => item.ID == id);
    public CarriableDataSO GetCarriableDataSoByID(string id) => Carriables.Find(carriable => carriable.ID == id);
}

public class TreasureChest : MonoBehaviour
{
    public bool isOpened;
    public ChestDataSO ChestDataSO;
    public string SyncCarriableID;
}

public class RescuePet : MonoBehaviour { }

public class CollectableLoreLog : MonoBehaviour
{
    /// <summary>The player who collected the log; null while it lies in the world.</summary>
    public FirstPersonController Network_collector;
}

public class PickableItem : MonoBehaviour
{
    /// <summary>The player holding the item; 0 while it lies on the ground.</summary>
    public int SyncPlayerID;
    public ItemDataSO ItemDataSO;
    public string SyncItemID;
}

public class CameraManager : MonoBehaviour
{
    public static CameraManager Instance;
    public Camera MainCamera;
    private void Awake() => Instance = this;
}

public class CompassSO : ScriptableObject
{
    public Sprite CaveEntrySprite;
}

public class HudCompass
{
    public CompassSO compassSO;
}

public class Hud : MonoBehaviour
{
    public static Hud Instance;
    public HudCompass HudCompass;
    private void Awake() => Instance = this;
}

public class InputManager : MonoBehaviour
{
    public enum InputState { Gameplay, Menu, Paused }
    public static InputManager Instance;
    public InputState CurrentInputState { get; private set; }
    private void Awake() => Instance = this;

    /// <summary>With setCursor the cursor shows in every state but Gameplay, as the game's menus do.</summary>
    public void SetState(InputState state, bool setCursor)
    {
        CurrentInputState = state;
        if (setCursor) Cursor.visible = state != InputState.Gameplay;
    }
}
