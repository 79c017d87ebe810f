// Stand-in for Egging On's game code (its Assembly-CSharp): World, EggCoreData, Egg, DronePaths and
// Persistent, with the members that TiktokCraft reaches by reflection. Effects on the game are
// written with Debug.Log.
using System.Collections.Generic;
using UnityEngine;

public class World : MonoBehaviour
{
    public static World instance;
    public EggCoreData eggCore;
    public Egg egg;

    public EggCoreData GetEggCore() => eggCore;
    public Egg GetEgg() => egg;
}

public class EggCoreData : MonoBehaviour
{
    public bool freeze { get; private set; }
    public bool yolkState { get; internal set; }

    public void Freeze()
    {
        freeze = true;
        Debug.Log("Egg frozen.");
    }

    public void Unfreeze()
    {
        freeze = false;
        Debug.Log("Egg unfrozen.");
    }
}

public class Egg : MonoBehaviour
{
    public EggCoreData core;

    public void FullCrack(Vector3 position, Vector3 direction, bool effects)
    {
        core.yolkState = true;
        Debug.Log($"Egg fully cracked at {position}.");
    }
}

public class DroneCallButton : MonoBehaviour
{
    public bool active;
}

public class DroneSpline
{
    public Vector3 position;
    public DroneCallButton callButton;
}

public class DronePaths : MonoBehaviour
{
    public static DronePaths instance;
    public Dictionary<int, DroneSpline> splines = new Dictionary<int, DroneSpline>();
}

public class SaveData
{
    public int currentDroneLandingHash;
    public int highestDroneLandingHash;
}

public class Persistent : MonoBehaviour
{
    public static Persistent instance;
    public SaveData saveData = new SaveData();
}
