/*
 * Tests the second game's plugin end to end through its own port. Each test loads that game's
 * level, adds RepoRuntime and connects a Channel, then sends frames and checks the reply's result
 * against player, item, enemy, light and audio state. Channel.Dispose resets the engine loop
 * between tests. Most tests read only the reply's result, and several repeat an action until it
 * runs out of targets and returns GameError.
 */
using System;
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using TiktokCraft.Repo;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace TiktokCraft.Tests;

/// <summary>
/// The R.E.P.O. plugin as the example joins it: the stand-in level, the plugin on a GameObject,
/// frames over its port.
/// </summary>
public sealed class RepoTests : IDisposable
{
    private readonly Channel _channel;
    private readonly PlayerAvatar _player;
    private readonly Rigidbody _body;

    public RepoTests()
    {
        RepoLevel.Load();
        new GameObject("BepInEx_Manager").AddComponent<RepoRuntime>();
        _channel = new Channel(RepoRuntime.Port);
        _player = PlayerAvatar.instance;
        _body = PlayerController.instance.rb;
    }

    public void Dispose() => _channel.Dispose();

    /// <summary>
    /// Returns only the result string; the frame carries no id because these tests never read it
    /// back.
    /// </summary>
    private string Send(string actionId, string args = "{}") =>
        (string)_channel.Send($"{{\"actionId\":\"{actionId}\",\"args\":{args}}}")["result"]!;

    /// <summary>
    /// Single throws unless exactly one object has the name, so each lookup also checks that only
    /// one such object was spawned.
    /// </summary>
    private static T Find<T>(string name) where T : Component => Object.FindObjectsOfType<T>().Single(found => found.name == name);

    [Fact]
    public void SetPlayerHealthHealsOrHurtsToTheTargetAndShowsTheBanner()
    {
        var reply = _channel.Send("{\"actionId\":\"set_player_health\",\"actionLabel\":\"Heal\",\"args\":{\"hp\":75},\"meta\":{\"displayName\":\"Ann\"}}");
        Assert.Equal("Success", (string?)reply["result"]);
        Assert.Equal(75, _player.playerHealth.health);
        Assert.Equal(new[] { "BELTADEX  /  Ann", "Heal" }, EngineLoop.Labels);
        // The health is first set to 75 and then to 20, so the value is set to the target in
        // either direction rather than added.
        Assert.Equal("Success", Send("set_player_health", "{\"hp\":20}"));
        Assert.Equal(20, _player.playerHealth.health);
    }

    [Fact]
    public void SetPlayerSpeedOverridesTheControllerSpeed()
    {
        Assert.Equal("Success", Send("set_player_speed", "{\"multiplier\":2,\"duration\":5}"));
        Assert.Equal(2f, PlayerController.instance.overrideSpeedMultiplier);
        Assert.Equal(5f, PlayerController.instance.overrideSpeedTimer);
    }

    [Fact]
    public void SetPlayerGravityPullsHarderUntilItsDurationEnds()
    {
        Assert.Equal("Success", Send("set_player_gravity", "{\"multiplier\":2,\"duration\":3}"));
        Channel.Steps(3.1f);
        var fallen = _body.velocity.y;
        // The fall speed after 3.1 s is checked within a band rather than as an exact value. One
        // second later it must be unchanged, which shows that the coroutine's extra pull ended
        // with its duration.
        Assert.InRange(fallen, -30f, -29f);
        Channel.Steps(1f);
        Assert.Equal(fallen, _body.velocity.y);
    }

    [Fact]
    public void TeleportPlayerMovesToEachTarget()
    {
        Assert.Equal("Success", Send("teleport_player", "{\"target\":\"random_nearby\"}"));
        Assert.Equal(0.2f, _body.position.y, 3);
        Assert.InRange(new Vector3(_body.position.x, 0, _body.position.z).magnitude, 4f, 8f);
        Assert.Equal("Success", Send("teleport_player", "{\"target\":\"nearest_teammate\"}"));
        // This target is checked on the avatar's transform, while the other targets are checked on
        // the controller's Rigidbody.
        Assert.Equal(new Vector3(6, 0.2f, 3), _player.transform.position);
        Assert.Equal("Success", Send("teleport_player", "{\"target\":\"extraction_point\"}"));
        Assert.Equal(new Vector3(0, 0.2f, 12), _body.position);
    }

    [Fact]
    public void LaunchPlayerPushesUp()
    {
        Assert.Equal("Success", Send("launch_player", "{\"force\":20}"));
        Assert.Equal(new Vector3(0, 20, 0), _body.velocity);
    }

    [Fact]
    public void KnockbackPlayerPushesBackAndUp()
    {
        Assert.Equal("Success", Send("knockback_player", "{\"force\":10}"));
        // (0, 0.35, -1) has length about 1.0595, so a force of 10 gives a velocity of about (0,
        // 3.30, -9.44).
        Assert.Equal(new Vector3(0, 0.35f, -1).normalized * 10f, _body.velocity);
    }

    [Fact]
    public void RevivePlayerRevivesOnlyTheDead()
    {
        var reply = _channel.Send("{\"actionId\":\"revive_player\"}");
        Assert.Equal("GameError", (string?)reply["result"]);
        Assert.Equal("The local player is not dead.", (string?)reply["message"]);

        // Traverse writes the private death flag and death head by reflection, so the second
        // revive finds a dead player to bring back.
        Traverse.Create(_player).Field("deadSet").SetValue(true);
        Traverse.Create(_player).Field("playerDeathHead").SetValue(new GameObject("Head").AddComponent<PlayerDeathHead>());
        Assert.Equal("Success", Send("revive_player"));
        Assert.False(Traverse.Create(_player).Field<bool>("deadSet").Value);
    }

    [Fact]
    public void GiveCurrencyAddsAndSaturates()
    {
        Assert.Equal("Success", Send("give_currency", "{\"amount\":500}"));
        Assert.Equal(600, StatsManager.instance.GetRunStatCurrency());
        Assert.Equal(600, CurrencyUI.instance.currencyShown);

        // Adding 500 to int.MaxValue - 10 would overflow, so the total is expected to stop at
        // int.MaxValue.
        StatsManager.instance.runStats["currency"] = int.MaxValue - 10;
        Assert.Equal("Success", Send("give_currency", "{\"amount\":500}"));
        Assert.Equal(int.MaxValue, StatsManager.instance.GetRunStatCurrency());
    }

    [Fact]
    public void SpawnValuableSpawnsEachTierAhead()
    {
        foreach (var (tier, prefab, value) in new[] { ("common", "Valuable Tiny", 100f), ("rare", "Valuable Medium", 1000f), ("legendary", "Valuable Tall", 5000f) })
        {
            Assert.Equal("Success", Send("spawn_valuable", $"{{\"tier\":\"{tier}\"}}"));
            // Instantiated copies take the prefab name with "(Clone)" appended, which is how each
            // tier's spawn is found.
            var valuable = Find<ValuableObject>(prefab + "(Clone)");
            Assert.Equal(new Vector3(0, 0.7f, 2.5f), valuable.transform.position);
            Assert.Equal(value, valuable.dollarValueCurrent);
        }
    }

    [Fact]
    public void DropAllItemsEmptiesInventoryAndHands()
    {
        Assert.Equal("Success", Send("drop_all_items"));
        Assert.Equal(0, Inventory.instance.InventorySpotsOccupied());
        Assert.False(PhysGrabber.instance.grabbed);
        // Once the hands and inventory are empty, the same action has nothing to drop and fails.
        Assert.Equal("GameError", Send("drop_all_items"));
    }

    [Fact]
    public void DropHeldItemDropsTheGrabFirstThenTheEquippedItem()
    {
        Assert.Equal("Success", Send("drop_held_item"));
        Assert.False(PhysGrabber.instance.grabbed);
        // The first drop takes what the grabber holds and leaves the one inventory item; the
        // second drop takes that item.
        Assert.Equal(1, Inventory.instance.InventorySpotsOccupied());
        Assert.Equal("Success", Send("drop_held_item"));
        Assert.Equal(0, Inventory.instance.InventorySpotsOccupied());
        Assert.Equal("GameError", Send("drop_held_item"));
    }

    [Fact]
    public void ForceGrabReleaseReleasesAndDisablesGrabbing()
    {
        Assert.Equal("Success", Send("force_grab_release", "{\"duration\":5}"));
        Assert.False(PhysGrabber.instance.grabbed);
        Assert.Equal(5f, PhysGrabber.instance.grabDisableTimer);
    }

    [Fact]
    public void SpawnEnemySpawnsEachDifficultyAhead()
    {
        Assert.Equal("Success", Send("spawn_enemy", "{\"enemyId\":\"weak\"}"));
        var weak = Find<Transform>("Enemy Weak").position;
        Assert.Equal(0f, weak.x);
        Assert.InRange(weak.z, 5f, 8f);
        Assert.Equal("Success", Send("spawn_enemy", "{\"enemyId\":\"strong\"}"));
        Find<Transform>("Enemy Strong");
        Assert.Equal("Success", Send("spawn_enemy", "{\"enemyId\":\"random\"}"));
        // The random pick adds a third enemy, so exactly three objects are named with the "Enemy "
        // prefix.
        Assert.Equal(3, Object.FindObjectsOfType<Transform>().Count(found => found.name.StartsWith("Enemy ")));
    }

    [Fact]
    public void TriggerAlarmPlaysTheNearestAlarmAndSendsEnemies()
    {
        _player.transform.position = new Vector3(1, 0, 1);
        Assert.Equal("Success", Send("trigger_alarm"));
        Assert.True(Find<AudioSource>("Sound").isPlaying);
        // The enemies are sent to the player's position, which is moved to (1, 0, 1) beforehand so
        // that point is not the origin.
        Assert.Equal(new Vector3(1, 0, 1), EnemyDirector.instance.investigatePoint);
    }

    [Fact]
    public void SpawnHazardSpawnsEachHazardTurnedOn()
    {
        foreach (var (hazard, prefab) in new[] { ("trap", "Item Mine"), ("gas", "Item Grenade Stun") })
        {
            Assert.Equal("Success", Send("spawn_hazard", $"{{\"hazardId\":\"{hazard}\"}}"));
            var toggle = Find<ItemToggle>(prefab + "(Clone)");
            Assert.True(toggle.toggleState);
            // Each hazard is spawned 3 ahead at a height of 0.45 and already toggled on.
            Assert.Equal(new Vector3(0, 0.45f, 3), toggle.transform.position);
        }
    }

    [Fact]
    public void TriggerExtractionActivatesTheNearestIdlePoint()
    {
        // The points are sorted by z. The first call activates only the first of them, the second
        // call the other, and the third finds no idle point.
        var points = Object.FindObjectsOfType<ExtractionPoint>().OrderBy(point => point.transform.position.z).ToArray();
        Assert.Equal("Success", Send("trigger_extraction"));
        Assert.Equal(new[] { ExtractionPoint.State.Active, ExtractionPoint.State.Idle }, points.Select(point => point.currentState));
        Assert.Equal("Success", Send("trigger_extraction"));
        Assert.Equal(ExtractionPoint.State.Active, points[1].currentState);
        Assert.Equal("GameError", Send("trigger_extraction"));
    }

    [Fact]
    public void FlickerLightsFlickersThenRestoresTheLights()
    {
        var lights = Object.FindObjectsOfType<Light>();
        Assert.Equal("Success", Send("flicker_lights"));
        Assert.Equal(2f, _player.flashlightFlickerTime);
        Assert.True(Find<AudioSource>("Sound").isPlaying);
        var sawDark = false;
        // 240 frames at 1/60 s each must outlast the flicker. Lights are toggled at random every
        // 0.1 s, so at least one is expected to go dark, and all must be back on at the end.
        for (var frame = 0; frame < 240; frame++)
        {
            EngineLoop.Step();
            sawDark |= lights.Any(light => !light.enabled);
        }
        Assert.True(sawDark);
        Assert.All(lights, light => Assert.True(light.enabled));
    }

    [Fact]
    public void PlaySoundEffectPlaysEachSound()
    {
        Assert.Equal("Success", Send("play_sound_effect", "{\"soundId\":\"alarm\"}"));
        Assert.True(Find<AudioSource>("Sound").isPlaying);
        Assert.Equal("Success", Send("play_sound_effect", "{\"soundId\":\"scream\"}"));
        // The scream and growl effects play on an AudioSource on the plugin's own GameObject, and
        // the two clips are told apart by their sample counts.
        var effects = Find<AudioSource>("BepInEx_Manager");
        Assert.Equal(46305, effects.clip.samples);
        Assert.Equal("Success", Send("play_sound_effect", "{\"soundId\":\"growl\"}"));
        Assert.Equal(59535, effects.clip.samples);
        Assert.True(effects.isPlaying);
    }

    [Fact]
    public void ThePluginsEndDestroysTheEffectAudio()
    {
        Assert.Equal("Success", Send("play_sound_effect", "{\"soundId\":\"scream\"}"));
        var effects = Find<AudioSource>("BepInEx_Manager");
        var clip = effects.clip;
        Object.Destroy(Object.FindObjectsOfType<RepoRuntime>().Single());
        // After the plugin is destroyed, its OnDestroy disposes the effect audio, and the
        // destroyed source and clip compare equal to null.
        Assert.True(effects == null);
        Assert.True(clip == null);
    }

    [Fact]
    public void HostGateRefusesClientsAndUngeneratedLevels()
    {
        // In this mode and connected to a room, only the master client counts as host. With the
        // level not generated, the scene check fails after the host check passes.
        GameManager.instance.gameMode = 1;
        PhotonNetwork.IsConnected = PhotonNetwork.InRoom = true;
        Assert.Equal("NotHost", Send("launch_player"));
        PhotonNetwork.IsMasterClient = true;
        Assert.Equal("Success", Send("launch_player"));
        LevelGenerator.Instance.Generated = false;
        Assert.Equal("SceneNotReady", Send("launch_player"));
    }

    [Fact]
    public void ArgumentsOutOfBoundsOrUnknownAreInvalid()
    {
        // Health 0 is out of range and each of the other values is an unknown id, so every one is
        // refused as InvalidCommand.
        Assert.Equal("InvalidCommand", Send("set_player_health", "{\"hp\":0}"));
        Assert.Equal("InvalidCommand", Send("teleport_player", "{\"target\":\"moon\"}"));
        Assert.Equal("InvalidCommand", Send("spawn_valuable", "{\"tier\":\"mythic\"}"));
        Assert.Equal("InvalidCommand", Send("spawn_enemy", "{\"enemyId\":\"boss\"}"));
        Assert.Equal("InvalidCommand", Send("spawn_hazard", "{\"hazardId\":\"lava\"}"));
        Assert.Equal("InvalidCommand", Send("play_sound_effect", "{\"soundId\":\"moo\"}"));
    }
}
