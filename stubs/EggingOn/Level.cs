// Stand-in for an Egging On level: builds a small scene in which every TiktokCraft action can
// succeed. Not part of the game; the example and the tests load it.
using UnityEngine;

public static class EggingOnLevel
{
    public const int LowLanding = 101, MiddleLanding = 202, HighLanding = 303;

    public static void Load()
    {
        var eggObject = new GameObject("PlayerEgg");
        eggObject.transform.position = new Vector3(0, 0.5f, 0);
        eggObject.AddComponent<Rigidbody>();
        eggObject.AddComponent<Collider>();
        eggObject.AddComponent<Renderer>();
        var core = eggObject.AddComponent<EggCoreData>();
        var egg = new GameObject("Egg").AddComponent<Egg>();
        egg.core = core;
        World.instance = new GameObject("World").AddComponent<World>();
        World.instance.eggCore = core;
        World.instance.egg = egg;

        new GameObject("StartPoint").transform.position = new Vector3(0, 0, -4);
        new GameObject("FinishPoint").transform.position = new Vector3(0, 45, 60);

        DronePaths.instance = new GameObject("DronePaths").AddComponent<DronePaths>();
        AddLanding(LowLanding, new Vector3(0, 0, 3));
        AddLanding(MiddleLanding, new Vector3(10, 15, 20));
        AddLanding(HighLanding, new Vector3(20, 30, 40));
        Persistent.instance = new GameObject("Persistent").AddComponent<Persistent>();
        Persistent.instance.saveData.currentDroneLandingHash = LowLanding;
        Persistent.instance.saveData.highestDroneLandingHash = HighLanding;

        AddCrate(new Vector3(3, 0.5f, 0));
        AddCrate(new Vector3(-2, 0.5f, 2));
    }

    private static void AddLanding(int hash, Vector3 position)
    {
        var button = new GameObject("DroneCallButton " + hash).AddComponent<DroneCallButton>();
        button.active = true;
        DronePaths.instance.splines[hash] = new DroneSpline { position = position, callButton = button };
    }

    private static void AddCrate(Vector3 position)
    {
        var crate = new GameObject("Crate");
        crate.transform.position = position;
        crate.AddComponent<Rigidbody>().mass = 20f;
        crate.AddComponent<Collider>();
    }
}
