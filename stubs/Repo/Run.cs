// Stand-in for R.E.P.O.'s run and level code (its Assembly-CSharp): SemiFunc, the managers and
// directors, levels, valuables, enemies, extraction points, items and sounds, with the members
// that TiktokCraft calls and plain state behind them. Effects are written with Debug.Log.
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

public static class SemiFunc
{
    public static PlayerAvatar PlayerGetLocal() => PlayerAvatar.instance;
    public static List<PlayerAvatar> PlayerGetAll() => Object.FindObjectsOfType<PlayerAvatar>().ToList();
    public static string PlayerGetSteamID(PlayerAvatar player) => player.steamID;
    public static bool IsMultiplayer() => GameManager.Multiplayer();
    public static bool RunIsShop() => RunManager.instance != null && RunManager.instance.levelCurrent == RunManager.instance.levelShop;
    public static bool RunIsArena() => RunManager.instance != null && RunManager.instance.levelCurrent == RunManager.instance.levelArena;
    public static bool RunIsLevel() => RunManager.instance != null && RunManager.instance.levelCurrent != null && !RunIsShop() && !RunIsArena();

    public static ExtractionPoint ExtractionPointGetNearest(Vector3 position) => Nearest(Object.FindObjectsOfType<ExtractionPoint>(), position);

    public static ExtractionPoint ExtractionPointGetNearestNotActivated(Vector3 position) =>
        Nearest(Object.FindObjectsOfType<ExtractionPoint>().Where(point => point.currentState == ExtractionPoint.State.Idle), position);

    private static ExtractionPoint Nearest(IEnumerable<ExtractionPoint> points, Vector3 position) =>
        points.OrderBy(point => Vector3.Distance(point.transform.position, position)).FirstOrDefault();
}

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    /// <summary>0 single player, 1 multiplayer.</summary>
    public int gameMode;

    public static bool Multiplayer() => instance != null && instance.gameMode == 1;
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public Level levelCurrent;
    public Level levelShop;
    public Level levelArena;
}

public class Level : ScriptableObject
{
    public List<LevelValuables> ValuablePresets = new List<LevelValuables>();
}

public class LevelValuables : ScriptableObject
{
    public List<PrefabRef> tiny = new List<PrefabRef>(), small = new List<PrefabRef>(), medium = new List<PrefabRef>(),
        big = new List<PrefabRef>(), wide = new List<PrefabRef>(), tall = new List<PrefabRef>(), veryTall = new List<PrefabRef>();
}

public class PrefabRef
{
    public string ResourcePath;
    public GameObject Prefab;

    public bool IsValid() => Prefab != null && !string.IsNullOrEmpty(ResourcePath);
}

public class ValuableObject : MonoBehaviour
{
    public float dollarValueOriginal;
    public float dollarValueCurrent;

    public void DollarValueSetLogic()
    {
        dollarValueCurrent = dollarValueOriginal;
        Debug.Log($"{name} is worth ${dollarValueCurrent}.");
    }
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;

    public void EnemySpawn(EnemySetup enemySetup, Vector3 position)
    {
        new GameObject(enemySetup.name).transform.position = position;
        Debug.Log($"Enemy {enemySetup.name} spawned at {position}.");
    }
}

public class EnemySetup : ScriptableObject { }

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemySetup> enemiesDifficulty1 = new List<EnemySetup>();
    public List<EnemySetup> enemiesDifficulty2 = new List<EnemySetup>();
    public List<EnemySetup> enemiesDifficulty3 = new List<EnemySetup>();
    public Vector3 investigatePoint;

    public void SetInvestigate(Vector3 position, float radius)
    {
        investigatePoint = position;
        Debug.Log($"Enemies within {radius} investigate {position}.");
    }
}

public class ExtractionPoint : MonoBehaviour
{
    public enum State { Idle, Active }

    public State currentState;
    public Sound soundAlarmGlobal;
}

public class RoundDirector : MonoBehaviour
{
    public static RoundDirector instance;

    public void RequestExtractionPointActivation(int photonViewID)
    {
        foreach (var point in Object.FindObjectsOfType<ExtractionPoint>().Where(point => point.GetComponent<PhotonView>()?.ViewID == photonViewID))
            point.currentState = ExtractionPoint.State.Active;
        Debug.Log($"Extraction point {photonViewID} activated.");
    }
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, int> runStats = new Dictionary<string, int> { ["currency"] = 0 };

    public int GetPlayerHealth(string steamID) => SemiFunc.PlayerGetAll().First(player => player.steamID == steamID).playerHealth.health;
    public int GetRunStatCurrency() => runStats["currency"];
}

public class PunManager : MonoBehaviour
{
    public static PunManager instance;

    public int SetRunStatSet(string statName, int value)
    {
        StatsManager.instance.runStats[statName] = value;
        return value;
    }
}

public class ShopManager : MonoBehaviour
{
    public static ShopManager instance;
    public int totalCurrency;
}

public class CurrencyUI : MonoBehaviour
{
    public static CurrencyUI instance;
    public int currencyShown;

    public void FetchCurrency()
    {
        currencyShown = StatsManager.instance.GetRunStatCurrency();
        Debug.Log($"Currency shows ${currencyShown}.");
    }
}

public class Item : ScriptableObject
{
    public bool disabled;
    public PrefabRef prefab;
    public Quaternion spawnRotationOffset = Quaternion.identity;
}

public class ItemToggle : MonoBehaviour
{
    public bool toggleState;

    public void ToggleItem(bool toggle, int player = -1)
    {
        toggleState = toggle;
        Debug.Log($"{name} toggled {(toggle ? "on" : "off")}.");
    }
}

public class ItemMineExplosive : MonoBehaviour { }

public class ItemGrenadeStun : MonoBehaviour { }

public class LightManager : MonoBehaviour
{
    public static LightManager instance;
    public Sound lampFlickerSound;
}

/// <summary>A set of clips; Play sounds one of them at a point from a new AudioSource.</summary>
public class Sound
{
    public AudioClip[] Sounds;

    public AudioSource Play(Vector3 position, float volumeMultiplier = 1f)
    {
        if (Sounds == null || Sounds.Length == 0) return null;
        var source = new GameObject("Sound").AddComponent<AudioSource>();
        source.transform.position = position;
        source.clip = Sounds[Random.Range(0, Sounds.Length)];
        source.Play();
        return source;
    }
}
