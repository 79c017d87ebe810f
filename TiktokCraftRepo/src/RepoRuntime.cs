using System.Collections;
using System.Linq;
using BepInEx;
using HarmonyLib;
using TiktokCraft.ModCore;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TiktokCraft.Repo;

/// <summary>
/// The R.E.P.O. plugin: BepInEx creates it, and Awake wires the actions to the command channel. It
/// also runs the effects that need a MonoBehaviour: gravity, hazards and the light flicker.
/// </summary>
[BepInPlugin("tiktokcraft.repo", "TiktokCraft R.E.P.O.", "1.0.0")]
public sealed class RepoRuntime : CmdPlugin
{
    public const int Port = 47231;
    private Coroutine? _gravity;

    private void Awake()
    {
        var harmony = new Harmony("tiktokcraft.repo");
        var registry = new ActionRegistry(new RepoHostGate());
        RepoActions.Register(registry, harmony, this, Logger.LogInfo);
        Listen(harmony, registry, Port);
    }

    protected override void OnDestroy()
    {
        RepoActions.DisposeAudio();
        base.OnDestroy();
    }

    /// <summary>
    /// The game's physics already pulls with gravity once, so each step adds the rest of the
    /// multiplier. A new call replaces a running one.
    /// </summary>
    public void ApplyGravity(PlayerController controller, float multiplier, int durationSeconds)
    {
        if (_gravity != null) StopCoroutine(_gravity);
        _gravity = StartCoroutine(Gravity(controller, multiplier, Time.time + durationSeconds));
    }

    private IEnumerator Gravity(PlayerController controller, float multiplier, float until)
    {
        while (Time.time < until && controller != null && controller.rb != null)
        {
            controller.rb.AddForce(Physics.gravity * (multiplier - 1f), ForceMode.Acceleration);
            yield return new WaitForFixedUpdate();
        }
        _gravity = null;
    }

    /// <summary>
    /// FindHazardItem only picks prefabs with an ItemToggle, so the spawned copy has one.
    /// </summary>
    public void ActivateHazard(GameObject hazard) => hazard.GetComponentInChildren<ItemToggle>().ToggleItem(true);

    /// <summary>
    /// Flickers the enabled lights at random for the time, then turns each back on.
    /// </summary>
    public bool FlickerLights(float seconds)
    {
        var lights = FindObjectsOfType<Light>().Where(light => light.enabled).ToArray();
        if (lights.Length == 0) return false;
        StartCoroutine(Flicker(lights, Time.time + seconds));
        return true;
    }

    private static IEnumerator Flicker(Light[] lights, float until)
    {
        while (Time.time < until)
        {
            foreach (var light in lights)
                if (light != null) light.enabled = Random.value > 0.5f;
            yield return new WaitForSeconds(0.1f);
        }
        foreach (var light in lights)
            if (light != null) light.enabled = true;
    }
}
