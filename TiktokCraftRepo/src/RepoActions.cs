/*
 * Registers eighteen named commands with an ActionRegistry, each lambda reading typed parameters
 * with defaults and calling a private handler that acts on the local player, level, inventory or
 * audio. Handlers check argument ranges first and game singletons second, and abort at the first
 * failed check through Invalid or GameState, which log and throw ActionDispatchException with a
 * result code. Register must run before any handler, because handlers read the stored runtime and
 * log. Spawns go through SpawnPrefab, which uses Photon room instantiation in multiplayer.
 * Synthesized effect clips and one AudioSource stay cached in static fields until DisposeAudio
 * destroys them.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using TiktokCraft.ModCore;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TiktokCraft.Repo;

public static class RepoActions
{
    /// <summary>
    /// Set by Register and dereferenced with ! by the gravity, hazard, light and sound handlers, so
    /// those handlers expect Register to have run.
    /// </summary>
    private static RepoRuntime? _runtime;
    private static Action<string>? _log;
    /// <summary>
    /// Created on first use by PlaySoundEffect and reused across calls; DisposeAudio destroys these
    /// and resets them to null.
    /// </summary>
    private static AudioSource? _effectSource;
    private static AudioClip? _screamClip;
    private static AudioClip? _growlClip;

    /// <summary>
    /// Each registration passes true as its third argument. A missing parameter falls back to the
    /// lambda's default, so set_player_health with no "hp" sets health to 100.
    /// </summary>
    public static void Register(ActionRegistry registry, Harmony harmony, RepoRuntime runtime, Action<string> log)
    {
        _runtime = runtime;
        _log = log;
        registry.Register("set_player_health", cmd => SetPlayerHealth(cmd.GetInt("hp", 100)), true);
        registry.Register("set_player_speed", cmd => SetPlayerSpeed(cmd.GetFloat("multiplier", 1f), cmd.GetInt("duration", 10)), true);
        registry.Register("set_player_gravity", cmd => SetPlayerGravity(cmd.GetFloat("multiplier", 1f), cmd.GetInt("duration", 10)), true);
        registry.Register("teleport_player", cmd => TeleportPlayer(cmd.GetString("target", "")), true);
        registry.Register("launch_player", cmd => LaunchPlayer(cmd.GetFloat("force", 10f)), true);
        registry.Register("revive_player", _ => RevivePlayer(), true);
        registry.Register("knockback_player", cmd => KnockbackPlayer(cmd.GetFloat("force", 10f)), true);
        registry.Register("give_currency", cmd => GiveCurrency(cmd.GetInt("amount", 1000)), true);
        registry.Register("spawn_valuable", cmd => SpawnValuable(cmd.GetString("tier", "")), true);
        registry.Register("drop_all_items", _ => DropAllItems(), true);
        registry.Register("drop_held_item", _ => DropHeldItem(), true);
        registry.Register("force_grab_release", cmd => ForceGrabRelease(cmd.GetInt("duration", 3)), true);
        registry.Register("spawn_enemy", cmd => SpawnEnemy(cmd.GetString("enemyId", "")), true);
        registry.Register("trigger_alarm", _ => TriggerAlarm(), true);
        registry.Register("spawn_hazard", cmd => SpawnHazard(cmd.GetString("hazardId", "")), true);
        registry.Register("trigger_extraction", _ => TriggerExtraction(), true);
        registry.Register("flicker_lights", _ => FlickerLights(), true);
        registry.Register("play_sound_effect", cmd => PlaySoundEffect(cmd.GetString("soundId", "")), true);
        log("Registered 18 verified R.E.P.O. actions.");
    }

    /// <summary>
    /// The trailing ! relies on GameState never returning: a missing avatar or health component
    /// always ends in a GameError throw.
    /// </summary>
    private static PlayerAvatar LocalPlayer()
    {
        var player = SemiFunc.PlayerGetLocal();
        if (player == null || player.playerHealth == null)
            GameState("The local player is not ready.");
        return player!;
    }

    private static PlayerController LocalController()
    {
        if (PlayerController.instance == null || PlayerController.instance.rb == null)
            GameState("The local player controller is not ready.");
        return PlayerController.instance!;
    }

    /// <summary>
    /// Needs a generated level and a run that is in a level state; handlers that touch level
    /// geometry, enemies or extraction points call this first.
    /// </summary>
    private static void RequireLevel()
    {
        if (LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated || !SemiFunc.RunIsLevel())
            GameState("No generated R.E.P.O. level is active.");
    }

    /// <summary>
    /// Reads the stored health for the player's Steam ID and heals or hurts by the difference, so
    /// current 70 and hp 40 gives Hurt(30), while equal values do nothing.
    /// </summary>
    private static void SetPlayerHealth(int hp)
    {
        if (hp < 1 || hp > 100) Invalid("Health must be between 1 and 100.");
        var player = LocalPlayer();
        if (StatsManager.instance == null)
            GameState("Player stats are not ready.");
        var id = SemiFunc.PlayerGetSteamID(player);
        var current = StatsManager.instance!.GetPlayerHealth(id);
        if (current < hp)
            player.playerHealth.Heal(hp - current, true);
        else if (current > hp)
            player.playerHealth.Hurt(current - hp, false);
    }

    /// <summary>
    /// Both ranges are checked before the controller is fetched, so a bad argument reports
    /// InvalidCommand even when the player isn't loaded.
    /// </summary>
    private static void SetPlayerSpeed(float multiplier, int durationSeconds)
    {
        if (multiplier < 0.1f || multiplier > 5f)
            Invalid("Speed multiplier must be between 0.1 and 5.");
        if (durationSeconds < 1 || durationSeconds > 60)
            Invalid("Duration must be between 1 and 60 seconds.");
        LocalController().OverrideSpeed(multiplier, durationSeconds);
    }

    /// <summary>
    /// Gravity allows a narrower range than speed, 0.1 to 3; timing is left to the runtime's
    /// ApplyGravity.
    /// </summary>
    private static void SetPlayerGravity(float multiplier, int durationSeconds)
    {
        if (multiplier < 0.1f || multiplier > 3f)
            Invalid("Gravity multiplier must be between 0.1 and 3.");
        if (durationSeconds < 1 || durationSeconds > 60)
            Invalid("Duration must be between 1 and 60 seconds.");
        _runtime!.ApplyGravity(LocalController(), multiplier, durationSeconds);
    }

    private static void TeleportPlayer(string target)
    {
        RequireLevel();
        PlayerAvatar player = LocalPlayer();
        PlayerController controller = LocalController();
        Vector3 origin = player.transform.position;
        Vector3 destination;
        // The default case throws through Invalid; its return exists only so that destination is
        // definitely assigned after the switch.
        switch (target)
        {
            case "random_nearby":
                // Zeroing y keeps the offset horizontal, and an almost zero vector is swapped for
                // forward so that normalizing never gets a zero length; the result is 4 to 8 m
                // away, then snapped to the ground.
                Vector3 direction = Random.insideUnitSphere;
                direction.y = 0f;
                if (direction.sqrMagnitude < 0.01f)
                    direction = Vector3.forward;
                direction = direction.normalized * Random.Range(4f, 8f);
                destination = FindGround(origin + direction);
                break;
            case "nearest_teammate":
                destination = NearestTeammate(player).transform.position + Vector3.up * 0.2f;
                break;
            case "extraction_point":
                ExtractionPoint point = SemiFunc.ExtractionPointGetNearest(origin);
                if (point == null)
                    GameState("No extraction point is available.");
                // Lands 2 m in front of the extraction point along its facing and 0.2 m up.
                destination = point!.transform.position + point.transform.forward * 2f + Vector3.up * 0.2f;
                break;
            default:
                Invalid($"Unknown teleport target '{target}'.");
                return;
        }
        // Velocity is cleared so the body carries no momentum to the destination, and the same
        // position is written to every transform that follows the player.
        controller.rb.velocity = Vector3.zero;
        controller.rb.position = destination;
        controller.transform.position = destination;
        player.transform.position = destination;
        if (player.playerTransform != null)
            player.playerTransform.position = destination;
    }

    /// <summary>
    /// Compares squared distances to avoid square roots, skips null entries and the local player,
    /// and keeps the first candidate on ties because the comparison is strict; throws when no other
    /// player exists.
    /// </summary>
    private static PlayerAvatar NearestTeammate(PlayerAvatar local)
    {
        PlayerAvatar? best = null;
        float bestDistance = float.MaxValue;
        foreach (var candidate in SemiFunc.PlayerGetAll())
        {
            if (candidate == null || candidate == local) continue;
            float distance = (candidate.transform.position - local.transform.position).sqrMagnitude;
            if (distance >= bestDistance) continue;
            bestDistance = distance;
            best = candidate;
        }
        if (best == null)
            GameState("No teammate is available.");
        return best!;
    }

    private static Vector3 FindGround(Vector3 candidate)
    {
        // Casts down from 8 m above the candidate for 20 m, so it finds surfaces from 8 m above to
        // 12 m below, ignoring triggers; the hit is lifted 0.2 m.
        if (Physics.Raycast(candidate + Vector3.up * 8f, Vector3.down, out var hit, 20f,
            Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            return hit.point + Vector3.up * 0.2f;
        // With no hit the unsnapped candidate is returned, which may be inside geometry or in the
        // air.
        return candidate;
    }

    private static void LaunchPlayer(float force)
    {
        if (force < 1f || force > 50f)
            Invalid("Launch force must be between 1 and 50.");
        // The impulse points straight up with magnitude equal to force.
        LocalPlayer().ForceImpulse(Vector3.up * force);
    }

    private static void RevivePlayer()
    {
        PlayerAvatar player = LocalPlayer();
        // Reads the private fields deadSet and playerDeathHead by name through Harmony's Traverse;
        // both must show death, otherwise Revive is not called.
        bool dead = Traverse.Create(player).Field<bool>("deadSet").Value;
        object? deathHead = Traverse.Create(player).Field("playerDeathHead").GetValue();
        if (!dead || deathHead == null)
            GameState("The local player is not dead.");
        player.Revive(false);
    }

    private static void KnockbackPlayer(float force)
    {
        if (force < 1f || force > 30f)
            Invalid("Knockback force must be between 1 and 30.");
        // Backward plus a 0.35 upward part, normalized so the magnitude equals force; facing
        // (0,0,1) gives (0,0.35,-1), about (0,0.33,-0.94) after normalizing.
        Vector3 impulse = -LocalController().transform.forward + Vector3.up * 0.35f;
        LocalPlayer().ForceImpulse(impulse.normalized * force);
    }

    private static void GiveCurrency(int amount)
    {
        if (amount < 1 || amount > 1000)
            Invalid("Currency amount must be between 1 and 1000.");
        if (StatsManager.instance == null || PunManager.instance == null)
            GameState("Run currency is not ready.");
        int current = StatsManager.instance!.GetRunStatCurrency();
        // Saturating add: when current + amount would pass int.MaxValue the total is capped there
        // instead of wrapping negative.
        int total = current > int.MaxValue - amount ? int.MaxValue : current + amount;
        // The value returned from the write is compared with the request, so a rejected or altered
        // write is reported as a GameError.
        int written = PunManager.instance!.SetRunStatSet("currency", total);
        if (written != total)
            GameState("The game rejected the currency update.");
        // The shop keeps its own total and the UI its own copy, so both are refreshed after the
        // run stat changes.
        if (SemiFunc.RunIsShop() && ShopManager.instance != null)
            ShopManager.instance.totalCurrency = total;
        if (CurrencyUI.instance != null)
            CurrencyUI.instance.FetchCurrency();
        _log?.Invoke($"Shop currency changed from {current} to {total}.");
    }

    /// <summary>
    /// Tiers map to size groups: common is tiny and small, rare is medium, big and wide, legendary
    /// is tall and veryTall.
    /// </summary>
    private static void SpawnValuable(string tier)
    {
        RequireLevel();
        // null! sends a missing RunManager into the null check on the next line.
        Level level = RunManager.instance != null ? RunManager.instance.levelCurrent : null!;
        if (level == null || level.ValuablePresets == null || level.ValuablePresets.Count == 0)
            GameState("This level has no valuable presets.");
        var candidates = new List<PrefabRef>();
        foreach (LevelValuables preset in level.ValuablePresets)
        {
            if (preset == null) continue;
            if (tier == "common")
            {
                Add(candidates, preset.tiny);
                Add(candidates, preset.small);
            }
            else if (tier == "rare")
            {
                Add(candidates, preset.medium);
                Add(candidates, preset.big);
                Add(candidates, preset.wide);
            }
            else if (tier == "legendary")
            {
                Add(candidates, preset.tall);
                Add(candidates, preset.veryTall);
            }
            else Invalid($"Unknown valuable tier '{tier}'.");
        }
        if (candidates.Count == 0)
            GameState($"No valuable is available for tier '{tier}'.");
        // Random.Range with ints excludes the upper bound, so every index is reachable; a prefab
        // appearing in several presets is weighted by its count.
        PrefabRef prefab = candidates[Random.Range(0, candidates.Count)];
        if (prefab == null || !prefab.IsValid())
            GameState("The selected valuable prefab is unavailable.");
        PlayerAvatar player = LocalPlayer();
        Vector3 ahead = player.transform.position + player.transform.forward * 2.5f;
        Vector3 position = FindGround(ahead) + Vector3.up * 0.5f;
        // Lands 2.5 m ahead of the player and 0.5 m above the ground; the dollar value is set only
        // when the spawned object has a ValuableObject component.
        var spawned = SpawnPrefab(prefab!, position, Quaternion.identity).GetComponent<ValuableObject>();
        if (spawned != null)
            spawned.DollarValueSetLogic();
    }

    /// <summary>
    /// Skips null lists, null references and references whose IsValid is false, so every candidate
    /// can be instantiated.
    /// </summary>
    private static void Add(List<PrefabRef> destination, List<PrefabRef>? source)
    {
        if (source == null) return;
        foreach (PrefabRef value in source)
            if (value != null && value.IsValid()) destination.Add(value);
    }

    private static GameObject SpawnPrefab(PrefabRef prefab, Vector3 position, Quaternion rotation)
    {
        // In multiplayer the object is created as a Photon room object from its resource path;
        // otherwise the prefab is instantiated locally.
        if (GameManager.Multiplayer())
            return PhotonNetwork.InstantiateRoomObject(prefab.ResourcePath, position, rotation, 0);
        return GameObject.Instantiate(prefab.Prefab, position, rotation);
    }

    private static void DropAllItems()
    {
        if (Inventory.instance == null)
            GameState("The inventory is not ready.");
        int occupied = Inventory.instance!.InventorySpotsOccupied();
        // Fails only when nothing is equipped and nothing is grabbed; either one alone lets the
        // drop go ahead.
        if (occupied == 0 && (PhysGrabber.instance == null || !PhysGrabber.instance.grabbed))
            GameState("The inventory and hands are empty.");
        // Equipped items may not be dropped in the shop or arena, but holding an object with
        // nothing equipped still passes this check there.
        if (occupied > 0 && (SemiFunc.RunIsShop() || SemiFunc.RunIsArena()))
            GameState("Equipped items cannot be dropped in the shop or arena.");
        Inventory.instance.ForceUnequip();
        ReleaseGrab(0.5f);
    }

    /// <summary>
    /// A grabbed object takes priority; otherwise the first equipped item in slot order is
    /// unequipped, and only outside the shop and arena.
    /// </summary>
    private static void DropHeldItem()
    {
        var grabber = PhysGrabber.instance;
        if (grabber != null && grabber.grabbed)
        {
            grabber.OverrideGrabRelease(-1, 0.5f);
            return;
        }
        if (Inventory.instance != null && !SemiFunc.RunIsShop() && !SemiFunc.RunIsArena())
        {
            foreach (InventorySpot spot in Inventory.instance.GetAllSpots())
            {
                var item = spot != null ? spot.CurrentItem : null;
                if (item != null && item.IsEquipped())
                {
                    item.RequestUnequip();
                    return;
                }
            }
        }
        GameState("No grabbed object or equipped item can be dropped here.");
    }

    private static void ForceGrabRelease(int durationSeconds)
    {
        if (durationSeconds < 1 || durationSeconds > 60)
            Invalid("Duration must be between 1 and 60 seconds.");
        var grabber = PhysGrabber.instance;
        if (grabber == null)
            GameState("The grab controller is not ready.");
        // The release happens only while something is held, but grabbing is disabled for the full
        // duration either way.
        if (grabber!.grabbed)
            grabber.OverrideGrabRelease(-1, durationSeconds);
        grabber.OverrideGrabDisable(durationSeconds);
    }

    /// <summary>
    /// With requireObject false, which every caller here uses, an empty hand is a silent no-op.
    /// </summary>
    private static void ReleaseGrab(float disableSeconds, bool requireObject = false)
    {
        var grabber = PhysGrabber.instance;
        if (grabber == null || !grabber.grabbed)
        {
            if (requireObject) GameState("The player is not holding an object.");
            return;
        }
        grabber.OverrideGrabRelease(-1, disableSeconds);
    }

    private static void SpawnEnemy(string enemyId)
    {
        RequireLevel();
        if (EnemyDirector.instance == null)
            GameState("The enemy director is not ready.");
        List<EnemySetup>? candidates;
        switch (enemyId)
        {
            case "weak":
                // weak uses difficulty 1 only; strong uses difficulty 3 and falls back to
                // difficulty 2 when that list is null or empty.
                candidates = EnemyDirector.instance!.enemiesDifficulty1;
                break;
            case "strong":
                candidates = EnemyDirector.instance!.enemiesDifficulty3;
                if (candidates == null || candidates.Count == 0)
                    candidates = EnemyDirector.instance.enemiesDifficulty2;
                break;
            case "random":
                // random merges the non-null entries of all three lists, so larger lists weigh
                // more in the pick.
                candidates = new List<EnemySetup>();
                AddEnemies(candidates, EnemyDirector.instance!.enemiesDifficulty1);
                AddEnemies(candidates, EnemyDirector.instance.enemiesDifficulty2);
                AddEnemies(candidates, EnemyDirector.instance.enemiesDifficulty3);
                break;
            default:
                Invalid($"Unknown enemy tier '{enemyId}'.");
                return;
        }
        if (candidates == null || candidates.Count == 0)
            GameState($"No enemy is available for tier '{enemyId}'.");
        EnemySetup setup = candidates![Random.Range(0, candidates.Count)];
        PlayerAvatar player = LocalPlayer();
        // Spawns 5 to 8 m ahead of the player at ground height, with no extra lift.
        Vector3 ahead = player.transform.position + player.transform.forward * Random.Range(5f, 8f);
        Vector3 spawnPosition = FindGround(ahead);
        LevelGenerator.Instance.EnemySpawn(setup, spawnPosition);
    }

    private static void AddEnemies(List<EnemySetup> destination, List<EnemySetup>? source)
    {
        if (source == null) return;
        foreach (EnemySetup value in source)
            if (value != null) destination.Add(value);
    }

    private static void TriggerAlarm()
    {
        RequireLevel();
        PlayerAvatar player = LocalPlayer();
        ExtractionPoint point = SemiFunc.ExtractionPointGetNearest(player.transform.position);
        // The || chain short-circuits, so Play runs only after the sound list is known to be
        // non-empty, and a null result from Play counts as failure.
        if (point == null || point.soundAlarmGlobal == null || point.soundAlarmGlobal.Sounds == null
            || point.soundAlarmGlobal.Sounds.Length == 0
            || point.soundAlarmGlobal.Play(player.transform.position) == null)
            GameState("No playable extraction alarm is available in this level.");
        // After the alarm sounds, enemies get an investigate point at the player's position.
        if (EnemyDirector.instance != null)
            EnemyDirector.instance.SetInvestigate(player.transform.position, 50f);
    }

    private static void SpawnHazard(string hazardId)
    {
        RequireLevel();
        Type componentType;
        // Each hazard id maps to a component type that a loaded item prefab must carry.
        switch (hazardId)
        {
            case "trap": componentType = typeof(ItemMineExplosive); break;
            case "gas": componentType = typeof(ItemGrenadeStun); break;
            default: Invalid($"Unknown hazard '{hazardId}'."); return;
        }
        Item? hazard = FindHazardItem(componentType);
        if (hazard == null)
            GameState($"No compatible '{hazardId}' hazard is loaded in this level.");
        PlayerAvatar player = LocalPlayer();
        Vector3 ahead = player.transform.position + player.transform.forward * 3f;
        Vector3 position = FindGround(ahead) + Vector3.up * 0.25f;
        // Lands 3 m ahead and 0.25 m above the ground, uses the item's own spawn rotation, then
        // the runtime activates it.
        GameObject spawned = SpawnPrefab(hazard!.prefab, position, hazard.spawnRotationOffset);
        _runtime!.ActivateHazard(spawned);
    }

    private static Item? FindHazardItem(Type componentType)
    {
        // FindObjectsOfTypeAll also returns loaded assets not present in the scene; the first
        // enabled, valid item whose prefab has both the hazard component and an ItemToggle wins.
        foreach (Item item in Resources.FindObjectsOfTypeAll<Item>())
        {
            if (item == null || item.disabled || item.prefab == null || !item.prefab.IsValid())
                continue;
            GameObject? prefab = item.prefab.Prefab;
            if (prefab == null) continue;
            if (prefab.GetComponentInChildren(componentType) == null
                || prefab.GetComponentInChildren<ItemToggle>() == null) continue;
            return item;
        }
        return null;
    }

    private static void TriggerExtraction()
    {
        RequireLevel();
        if (RoundDirector.instance == null)
            GameState("The round director is not ready.");
        // Only extraction points not yet activated are considered, nearest to the player first.
        ExtractionPoint point = SemiFunc.ExtractionPointGetNearestNotActivated(LocalPlayer().transform.position);
        if (point == null)
            GameState("No idle extraction point is available; wait for one in a generated level.");
        PhotonView? view = point!.GetComponent<PhotonView>();
        if (GameManager.Multiplayer() && view == null)
            GameState("The extraction point has no network identity.");
        // In single player a point without a PhotonView is still requested with -1 as its id.
        RoundDirector.instance!.RequestExtractionPointActivation(view != null ? view.ViewID : -1);
    }

    private static void FlickerLights()
    {
        RequireLevel();
        // The flashlight flicker and lamp sound follow only after the runtime reports that level
        // lights flickered.
        if (!_runtime!.FlickerLights(3.5f))
            GameState("No active level lights were found.");
        PlayerAvatar player = LocalPlayer();
        player.FlashlightFlicker(2f);
        if (LightManager.instance != null && LightManager.instance.lampFlickerSound != null)
            LightManager.instance.lampFlickerSound.Play(player.transform.position);
    }

    private static void PlaySoundEffect(string soundId)
    {
        RequireLevel();
        PlayerAvatar player = LocalPlayer();
        // The alarm reuses the nearest extraction point's global alarm; scream and growl are
        // synthesized once, then cached.
        if (soundId == "alarm")
        {
            ExtractionPoint point = SemiFunc.ExtractionPointGetNearest(player.transform.position);
            if (point == null || point.soundAlarmGlobal == null)
                GameState("No alarm sound is available.");
            if (point!.soundAlarmGlobal.Play(player.transform.position) == null)
                GameState("The alarm sound has no playable clip.");
            return;
        }
        if (soundId != "scream" && soundId != "growl")
            Invalid($"Unknown sound effect '{soundId}'.");

        AudioClip? clip = soundId == "scream" ? _screamClip : _growlClip;
        if (clip == null)
        {
            clip = CreateEffectClip(soundId);
            if (soundId == "scream")
                _screamClip = clip;
            else
                _growlClip = clip;
        }
        if (_effectSource == null)
        {
            if (_runtime == null || !_runtime.gameObject.activeInHierarchy)
                GameState("Audio playback is unavailable because the mod is not active.");
            _effectSource = _runtime!.gameObject.AddComponent<AudioSource>();
            _effectSource.playOnAwake = false;
            _effectSource.loop = false;
            _effectSource.spatialBlend = 0f;
            _effectSource.volume = 0.65f;
        }
        if (!_effectSource!.enabled || AudioListener.pause)
            GameState("Audio playback is disabled in the current game state.");
        // Stop before switching clips so a replay restarts; the checks after Play confirm playback
        // really began with this clip.
        _effectSource.Stop();
        _effectSource.clip = clip;
        _effectSource.Play();
        if (!_effectSource.isPlaying || _effectSource.clip != clip)
            GameState($"The '{soundId}' effect could not start playback.");
    }

    /// <summary>
    /// Builds a mono 44.1 kHz clip, about 46305 samples for scream (1.05 s) and 59535 for growl
    /// (1.35 s), from a sweeping tone plus filtered noise.
    /// </summary>
    private static AudioClip CreateEffectClip(string soundId)
    {
        bool scream = soundId == "scream";
        const int sampleRate = 44100;
        double duration = scream ? 1.05 : 1.35;
        float[] samples = new float[(int)(sampleRate * duration)];
        double phase = 0;
        double filtered = 0;
        uint seed = scream ? 0x531D4A2u : 0xA73C91Eu;
        for (int i = 0; i < samples.Length; i++)
        {
            double t = i / (double)sampleRate;
            double u = t / duration;
            // Pitch falls linearly with progress u and wobbles sinusoidally: scream goes about 850
            // Hz to 560 Hz, growl 94 Hz to 69 Hz.
            double frequency = scream
                ? 850.0 - 290.0 * u + 22.0 * Math.Sin(t * 75.0)
                : 94.0 - 25.0 * u + 5.0 * Math.Sin(t * 29.0);
            // Accumulating phase keeps the wave continuous while the frequency changes.
            phase += 2.0 * Math.PI * frequency / sampleRate;
            // Linear congruential step; uint arithmetic wraps modulo 2^32.
            seed = seed * 1664525u + 1013904223u;
            // The top 24 bits divided by 2^24 give [0, 1), mapped to [-1, 1).
            double noise = ((seed >> 8) / 16777216.0) * 2.0 - 1.0;
            // One-pole low-pass; the growl's 0.96/0.04 weights smooth the noise far more than the
            // scream's.
            filtered = filtered * (scream ? 0.72 : 0.96) + noise * (scream ? 0.28 : 0.04);
            // Attack ramps from 0 to 1 over 55 or 110 ms, release ramps back to 0 over the last
            // 260 or 330 ms, and their product shapes the sound.
            double attack = Math.Min(1.0, t / (scream ? 0.055 : 0.11));
            double release = Math.Min(1.0, (duration - t) / (scream ? 0.26 : 0.33));
            double envelope = attack * release;
            double value = scream
                ? (Math.Sin(phase) * 0.55 + Math.Sin(phase * 2.0) * 0.18 + filtered * 0.22)
                : (Math.Sin(phase) * 0.52 + Math.Sin(phase * 2.0) * 0.24
                    + Math.Sin(phase * 3.0) * 0.12 + filtered * 0.28);
            samples[i] = (float)(value * envelope * (scream ? 0.56 : 0.68));
        }
        // A non-streamed single-channel clip; if SetData fails the clip is destroyed before the
        // throw.
        AudioClip result = AudioClip.Create($"TiktokCraft {soundId}", samples.Length, 1, sampleRate, false);
        if (result == null)
            GameState($"The '{soundId}' audio clip could not be created.");
        if (!result!.SetData(samples, 0))
        {
            GameObject.Destroy(result);
            GameState($"The '{soundId}' audio samples could not be loaded.");
        }
        return result;
    }

    /// <summary>
    /// Stops and destroys the source and cached clips, then clears the fields so the next
    /// PlaySoundEffect recreates them.
    /// </summary>
    public static void DisposeAudio()
    {
        if (_effectSource != null)
        {
            _effectSource.Stop();
            GameObject.Destroy(_effectSource);
        }
        if (_screamClip != null) GameObject.Destroy(_screamClip);
        if (_growlClip != null) GameObject.Destroy(_growlClip);
        _screamClip = null;
        _growlClip = null;
        _effectSource = null;
    }

    /// <summary>
    /// Logs and throws a GameError result; callers rely on this never returning.
    /// </summary>
    private static void GameState(string message)
    {
        _log?.Invoke(message);
        throw new ActionDispatchException(ActionResult.GameError, message);
    }

    /// <summary>
    /// Same as GameState but with InvalidCommand, used for bad arguments rather than unready game
    /// state.
    /// </summary>
    private static void Invalid(string message)
    {
        _log?.Invoke(message);
        throw new ActionDispatchException(ActionResult.InvalidCommand, message);
    }
}
