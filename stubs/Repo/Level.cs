// Stand-in for a generated R.E.P.O. level: builds a small scene in which every TiktokCraft action can
// succeed. Not part of the game; the example and the tests load it.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public static class RepoLevel
{
    public static void Load()
    {
        // Real PUN exposes IsConnected, InRoom and IsMasterClient as read-only, but this stub
        // gives them setters, so the level can start offline with all three false and a test can
        // turn them on.
        PhotonNetwork.IsConnected = PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = false;
        GameManager.instance = Singleton<GameManager>();
        RunManager.instance = Singleton<RunManager>();
        RunManager.instance.levelCurrent = new Level { name = "Level" };
        RunManager.instance.levelShop = new Level { name = "Shop" };
        RunManager.instance.levelArena = new Level { name = "Arena" };
        var valuables = new LevelValuables();
        valuables.tiny.Add(Prefab("Valuable Tiny", typeof(ValuableObject)));
        valuables.medium.Add(Prefab("Valuable Medium", typeof(ValuableObject)));
        valuables.tall.Add(Prefab("Valuable Tall", typeof(ValuableObject)));
        foreach (var (valuable, value) in new[] { (valuables.tiny, 100f), (valuables.medium, 1000f), (valuables.tall, 5000f) })
            valuable[0].Prefab.GetComponent<ValuableObject>().dollarValueOriginal = value;
        RunManager.instance.levelCurrent.ValuablePresets.Add(valuables);
        LevelGenerator.Instance = Singleton<LevelGenerator>();
        LevelGenerator.Instance.Generated = true;

        PlayerAvatar.instance = Player("Player", "local", Vector3.zero);
        Player("Teammate", "mate", new Vector3(6, 0, 3));
        PlayerController.instance = PlayerAvatar.instance.gameObject.AddComponent<PlayerController>();
        PlayerController.instance.rb = PlayerAvatar.instance.gameObject.AddComponent<Rigidbody>();
        StatsManager.instance = Singleton<StatsManager>();
        StatsManager.instance.runStats["currency"] = 100;
        PunManager.instance = Singleton<PunManager>();
        ShopManager.instance = Singleton<ShopManager>();
        CurrencyUI.instance = Singleton<CurrencyUI>();

        Inventory.instance = Singleton<Inventory>();
        var spot = new GameObject("Inventory Spot").AddComponent<InventorySpot>();
        spot.CurrentItem = new GameObject("Item Flashlight").AddComponent<ItemEquippable>();
        spot.CurrentItem.equippedSpot = spot;
        Inventory.instance.inventorySpots.Add(spot);
        PhysGrabber.instance = Singleton<PhysGrabber>();
        PhysGrabber.instance.grabbed = true;

        EnemyDirector.instance = Singleton<EnemyDirector>();
        EnemyDirector.instance.enemiesDifficulty1.Add(new EnemySetup { name = "Enemy Weak" });
        EnemyDirector.instance.enemiesDifficulty2.Add(new EnemySetup { name = "Enemy Medium" });
        EnemyDirector.instance.enemiesDifficulty3.Add(new EnemySetup { name = "Enemy Strong" });
        AddExtractionPoint(11, new Vector3(0, 0, 10));
        AddExtractionPoint(12, new Vector3(0, 0, 30));
        RoundDirector.instance = Singleton<RoundDirector>();

        HazardItem("Item Mine", typeof(ItemMineExplosive));
        HazardItem("Item Grenade Stun", typeof(ItemGrenadeStun));
        for (var index = 0; index < 3; index++)
            new GameObject("Level Light").AddComponent<Light>();
        LightManager.instance = Singleton<LightManager>();
        LightManager.instance.lampFlickerSound = MakeSound("lamp flicker");
    }

    private static T Singleton<T>() where T : Component, new() => new GameObject(typeof(T).Name).AddComponent<T>();

    private static PlayerAvatar Player(string name, string steamID, Vector3 position)
    {
        var player = Singleton<PlayerAvatar>();
        player.name = name;
        player.transform.position = position;
        player.steamID = steamID;
        player.playerTransform = player.transform;
        player.playerHealth = player.gameObject.AddComponent<PlayerHealth>();
        player.playerHealth.health = 40;
        return player;
    }

    private static void AddExtractionPoint(int viewID, Vector3 position)
    {
        var point = Singleton<ExtractionPoint>();
        point.transform.position = position;
        point.soundAlarmGlobal = MakeSound("extraction alarm");
        point.gameObject.AddComponent<PhotonView>().ViewID = viewID;
    }

    private static Sound MakeSound(string name) => new Sound { Sounds = new[] { AudioClip.Create(name, 44100, 1, 44100, false) } };

    /// <summary>A prefab lies out of sight under the level; Photon finds it by its resource path.</summary>
    private static PrefabRef Prefab(string name, params System.Type[] components)
    {
        var prefab = new GameObject(name);
        prefab.transform.position = new Vector3(0, -100, 0);
        foreach (var component in components)
            prefab.AddComponent(component);
        // Real PUN's InstantiateRoomObject gets its prefab through its prefab pool, which by
        // default loads it from a Resources folder. This stub instead looks the name up in
        // PhotonNetwork.Prefabs, so every prefab has to be registered here first.
        PhotonNetwork.Prefabs[name] = prefab;
        return new PrefabRef { ResourcePath = name, Prefab = prefab };
    }

    private static void HazardItem(string name, System.Type component) =>
        new Item { name = name, prefab = Prefab(name, component, typeof(ItemToggle)) };
}
