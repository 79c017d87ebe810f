/*
 * Carries out the host-only viewer actions on the player's egg rigidbody. Register maps action ids
 * to handlers, and each handler first asks the locator for the body. A case that cannot be handled
 * throws ActionDispatchException with PermanentlyUnsupported. Game state is reached by reflection,
 * through static instance fields of types resolved from Assembly-CSharp and through members found
 * on the egg core. Timed effects run as coroutines on the supplied MonoBehaviour, and the freeze
 * keeps its body, routine and remaining seconds in fields, so a repeat request extends the running
 * freeze instead of starting a second one.
 */
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TiktokCraft.ModCore;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace TiktokCraft.EggingOn;

public sealed class EggingOnActions
{
    /// <summary>
    /// Public and non-public instance members; static instance fields are looked up with their own
    /// flags where needed.
    /// </summary>
    private const BindingFlags GameMembers = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    /// <summary>
    /// Tried in this order on each component by RandomSkin; the first parameterless match is
    /// called.
    /// </summary>
    private static readonly string[] SkinMethods = { "RandomizeSkin", "RandomizeAppearance", "SetRandomSkin", "NextSkin" };

    private readonly MonoBehaviour _runner;
    private readonly PlayerEggLocator _locator;
    private readonly Action<string> _log;
    private readonly InputScrambler _inputScrambler;
    /// <summary>
    /// Shared by Freeze and FreezeFor: the routine and the body are non-null only while a freeze
    /// runs, and later requests can raise the remaining seconds during the countdown.
    /// </summary>
    private Coroutine? _freezeRoutine;
    private Rigidbody? _freezeBody;
    private float _freezeSecondsRemaining;

    /// <summary>
    /// Set only when MoveDrone rejects a request for a known reason; a success leaves any earlier
    /// value in place, so ClearDroneFailureCode is needed to tell runs apart.
    /// </summary>
    public string? LastDroneFailureCode { get; private set; }

    public EggingOnActions(MonoBehaviour runner, PlayerEggLocator locator, Harmony harmony, Action<string>? log)
    {
        _runner = runner;
        _locator = locator;
        // A null logger becomes a no-op, so every _log call below can skip null checks.
        _log = log ?? (_ => { });
        _inputScrambler = new InputScrambler(harmony, _log);
    }

    public void Register(ActionRegistry registry)
    {
        // Duration defaults to 8 seconds when the command has none; Freeze clamps it to 1..60.
        registry.Register("freeze", cmd => Freeze(cmd.GetInt("duration", 8)), hostOnly: true);
        registry.Register("scramble_inputs", _ => ScrambleInputs(), hostOnly: true);
        // Vector3.forward acts as a sentinel that Slap replaces with the body's right side tilted
        // upward; slap_random passes a real direction.
        registry.Register("slap", _ => Slap(Vector3.forward), hostOnly: true);
        registry.Register("random_teleport", _ => RandomTeleport(), hostOnly: true);
        registry.Register("full_crack", _ => FullCrack(), hostOnly: true);
        registry.Register("bomb", _ => Bomb(), hostOnly: true);
        registry.Register("random_skin", _ => RandomSkin(), hostOnly: true);
        registry.Register("slap_random", _ => Slap(RandomHorizontalDirection()), hostOnly: true);
        registry.Register("teleport_start", _ => TeleportToMarker(finish: false), hostOnly: true);
        registry.Register("teleport_finish", _ => TeleportToMarker(finish: true), hostOnly: true);
        registry.Register("drone_next", _ => MoveDrone(next: true), hostOnly: true);
        registry.Register("drone_previous", _ => MoveDrone(next: false), hostOnly: true);
    }

    public void ClearDroneFailureCode() => LastDroneFailureCode = null;

    private void Freeze(int duration)
    {
        var body = _locator.Require();
        // A second request for the same body only resets the countdown; one for a different body
        // is refused, because the running coroutine holds only the original body.
        if (_freezeRoutine is not null && _freezeBody != body)
            throw new ActionDispatchException(ActionResult.PermanentlyUnsupported, "The player egg changed while a freeze is still active.");

        // Example: 0 becomes 1 and 90 becomes 60; FreezeFor reads this field each frame, so a
        // request made with 2 seconds left restarts the count from the new value.
        _freezeSecondsRemaining = Mathf.Clamp(duration, 1, 60);
        _log($"Player egg freeze requested for {_freezeSecondsRemaining} seconds of focused gameplay.");
        // The active routine already keeps the body frozen, so updating the countdown is enough.
        if (_freezeRoutine is not null) return;

        var core = RequireEggCore();
        var type = core.GetType();
        var freeze = type.GetMethod("Freeze", GameMembers, null, Type.EmptyTypes, null);
        var unfreeze = type.GetMethod("Unfreeze", GameMembers, null, Type.EmptyTypes, null);
        var state = type.GetProperty("freeze", GameMembers);
        // All three members are checked before anything changes, so an unsupported build leaves
        // the body untouched.
        if (freeze is null || unfreeze is null || state is null)
            throw new ActionDispatchException(ActionResult.PermanentlyUnsupported,
                "This Egging On build does not expose the player freeze state.");

        // The prior freeze state and constraints are captured before freezing so FreezeFor can put
        // back exactly what was there.
        var wasFrozen = (bool)state.GetValue(core);
        var originalConstraints = body.constraints;
        freeze.Invoke(core, null);
        body.velocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;
        body.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
        _freezeBody = body;
        _log($"Player egg frozen through EggCoreData (alreadyFrozen={wasFrozen}).");
        _freezeRoutine = _runner.StartCoroutine(FreezeFor(body, core, freeze, unfreeze, state, originalConstraints, wasFrozen));
    }

    /// <summary>
    /// Holds the freeze every frame until the body or core is destroyed or the countdown runs out,
    /// then restores the saved constraints and clears the shared fields so a later Freeze starts a
    /// fresh routine.
    /// </summary>
    private IEnumerator FreezeFor(Rigidbody body, object core, MethodInfo freeze, MethodInfo unfreeze, PropertyInfo state, RigidbodyConstraints originalConstraints, bool wasFrozen)
    {
        var focused = false;
        // Unity's overloaded bool makes a destroyed core end the loop even though the reference is
        // still non-null.
        while (body != null && core is Object liveCore && liveCore && _freezeSecondsRemaining > 0f)
        {
            // Re-applied each frame so the freeze holds even if the game unfreezes or moves the
            // egg itself.
            if (!(bool)state.GetValue(core)) freeze.Invoke(core, null);
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
            body.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
            // Time counts only while the window has focus and the game is not paused, so switching
            // away or pausing does not use up the freeze.
            if (Application.isFocused && Time.timeScale > 0f)
            {
                if (!focused)
                {
                    focused = true;
                    _log("Player egg freeze countdown started with game focused.");
                }
                // At most 0.1 seconds per frame: a 2-second stall shortens the freeze by only 0.1
                // seconds.
                _freezeSecondsRemaining -= Mathf.Min(Time.deltaTime, 0.1f);
            }
            yield return null;
        }
        // Constraints are restored whenever the body survives, even if the core is gone.
        if (body != null) body.constraints = originalConstraints;
        // An egg that was already frozen before the dispatch belongs to the player or the game.
        if (!wasFrozen && core is Object remainingCore && remainingCore && (bool)state.GetValue(core)) unfreeze.Invoke(core, null);
        _log("Player egg freeze interval ended.");
        _freezeBody = null;
        _freezeRoutine = null;
    }

    private void ScrambleInputs()
    {
        // When the input hook takes over for 4 seconds the method returns; only otherwise does the
        // physics fallback run.
        if (_inputScrambler.Activate(4f)) return;

        _log("Rewired axis hooks were unavailable; using the bounded physics fallback.");
        _runner.StartCoroutine(ScrambleFor(_locator.Require(), 4f));
    }

    /// <summary>
    /// Every 0.12 real seconds, pushes the body along a random upward-tilted direction and spins
    /// it, timed in real seconds so time scale does not change its length; it stops early if the
    /// body is destroyed.
    /// </summary>
    private static IEnumerator ScrambleFor(Rigidbody body, float seconds)
    {
        var until = Time.realtimeSinceStartup + seconds;
        while (body != null && Time.realtimeSinceStartup < until)
        {
            var force = RandomHorizontalDirection() * 2.5f;
            body.AddForce(force, ForceMode.Acceleration);
            body.AddTorque(Random.onUnitSphere * 2.5f, ForceMode.Acceleration);
            yield return new WaitForSecondsRealtime(0.12f);
        }
    }

    private void Slap(Vector3 direction)
    {
        var body = _locator.Require();
        // Example: with the sentinel, the push is right plus 0.35 up, normalized to a 12-unit
        // velocity change; any other direction is only normalized.
        var push = direction == Vector3.forward
            ? body.transform.right + Vector3.up * 0.35f
            : direction;
        body.AddForce(push.normalized * 12f, ForceMode.VelocityChange);
        body.AddTorque(Random.onUnitSphere * 5f, ForceMode.VelocityChange);
    }

    private void RandomTeleport()
    {
        var body = _locator.Require();
        // Offset of 6 to 18 units along RandomHorizontalDirection, which has an upward part, so
        // the offset also adds some height.
        var horizontal = RandomHorizontalDirection() * Random.Range(6f, 18f);
        var sky = body.position + horizontal + Vector3.up * 24f;
        var destination = body.position + horizontal;
        // The ray starts 24 units above the target and reaches 60 units down; on a hit the egg
        // lands 1.2 units above it, otherwise at the raw offset point.
        if (Physics.Raycast(sky, Vector3.down, out var hit, 60f))
            destination = hit.point + Vector3.up * 1.2f;

        Teleport(body, destination);
    }

    private void FullCrack()
    {
        var body = _locator.Require();
        // Goes through World.instance and GetEgg to the egg's FullCrack; any missing link in this
        // chain leaves method null and raises the unsupported error.
        var worldType = Type.GetType("World, Assembly-CSharp", throwOnError: false);
        var instance = worldType?.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
        var egg = worldType?.GetMethod("GetEgg", BindingFlags.Public | BindingFlags.Instance)?.Invoke(instance, null);
        var method = egg?.GetType().GetMethod(
            "FullCrack",
            BindingFlags.Public | BindingFlags.Instance,
            null,
            new[] { typeof(Vector3), typeof(Vector3), typeof(bool) },
            null);
        if (method is null)
            throw new ActionDispatchException(ActionResult.PermanentlyUnsupported,
                "This Egging On build exposes no supported FullCrack(Vector3, Vector3, bool) method.");

        method.Invoke(egg, new object[] { body.position, Vector3.right, true });
    }

    private void Bomb()
    {
        var body = _locator.Require();
        var center = body.worldCenterOfMass;
        // Every rigidbody within 9 units is pushed once, including the player's own.
        var pushed = new HashSet<Rigidbody>();
        foreach (var collider in Physics.OverlapSphere(center, 9f))
        {
            var nearby = collider.attachedRigidbody;
            // A rigidbody with several colliders shows up once per collider in the overlap, and
            // the set's Add filters the repeats.
            if (nearby != null && pushed.Add(nearby))
                nearby.AddExplosionForce(900f, center, 9f, 2f, ForceMode.Impulse);
        }
    }

    private void RandomSkin()
    {
        var body = _locator.Require();
        // The first component around the body that has one of the skin methods gets it called;
        // only when none does is every renderer tinted.
        if (TryInvokeAllowed(body.gameObject, SkinMethods, componentTypeMustContain: null))
            return;

        var renderers = body.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0) throw Unsupported("skin", SkinMethods);
        // Any hue, saturation 0.45..1 and value 0.6..1, so the tint is never washed out or dark.
        var color = Random.ColorHSV(0f, 1f, 0.45f, 1f, 0.6f, 1f);
        foreach (var renderer in renderers)
            if (renderer != null && renderer.material != null)
                renderer.material.color = color;
    }

    private void TeleportToMarker(bool finish)
    {
        var body = _locator.Require();
        var tokens = finish
            ? new[] { "finish", "goal", "freedom", "finishpoint" }
            : new[] { "start", "spawn", "henhouse", "startpoint", "playerspawn" };
        // Every active Transform is scanned and sorted by height.
        var markers = Object.FindObjectsOfType<Transform>()
            .Where(transform => transform != null && MatchesMarker(transform.name, tokens))
            .OrderBy(transform => transform.position.y)
            .ToArray();
        if (markers.Length == 0)
            throw new ActionDispatchException(ActionResult.PermanentlyUnsupported,
                $"No {(finish ? "finish" : "start")} marker exists in this level.");

        // Finish uses the highest matching marker and start the lowest.
        var marker = finish ? markers[^1] : markers[0];
        Teleport(body, marker.position + Vector3.up * 1.2f);
    }

    private void MoveDrone(bool next)
    {
        var body = _locator.Require();
        var core = RequireEggCore();
        var yolk = core.GetType().GetProperty("yolkState", GameMembers);
        // yolkState must read back as a bool; true means the egg is cracked, and drone moves then
        // need an intact egg.
        if (yolk is null || yolk.GetValue(core) is not bool cracked)
            throw new ActionDispatchException(ActionResult.PermanentlyUnsupported,
                "The player egg state is unavailable in this Egging On build.");
        if (cracked)
        {
            LastDroneFailureCode = "drone_intact_egg_required";
            throw new ActionDispatchException(ActionResult.PermanentlyUnsupported,
                "Drone checkpoints require an intact egg.");
        }

        // Both singletons must be live; the current and highest landing hashes come from the save
        // data and the landing table from the splines collection.
        var drone = RequireGameSingleton("DronePaths");
        var persistent = RequireGameSingleton("Persistent");
        var save = persistent.GetType().GetField("saveData", GameMembers)?.GetValue(persistent);
        var currentHash = (int?)save?.GetType().GetField("currentDroneLandingHash", GameMembers)?.GetValue(save);
        var highestHash = (int?)save?.GetType().GetField("highestDroneLandingHash", GameMembers)?.GetValue(save);
        var splines = drone.GetType().GetField("splines", GameMembers)?.GetValue(drone) as IEnumerable;
        if (currentHash is null || highestHash is null || splines is null)
            throw new ActionDispatchException(ActionResult.PermanentlyUnsupported,
                "Drone navigation is unavailable in this Egging On build.");

        var landings = new List<(int Hash, Vector3 Position)>();
        // Each entry is read by reflection as a key/value pair: an int key is the landing hash and
        // the value's position field its location, and entries missing either are skipped.
        foreach (var pair in splines)
        {
            var pairType = pair.GetType();
            if (pairType.GetProperty("Key")?.GetValue(pair) is not int hash) continue;
            var value = pairType.GetProperty("Value")?.GetValue(pair);
            if (value?.GetType().GetField("position")?.GetValue(value) is not Vector3 position) continue;
            var callButton = value.GetType().GetField("callButton")?.GetValue(value) as MonoBehaviour;
            // Unlocked means the call button exists, is active and enabled, and its own active
            // field reads true; the current and highest saved landings are kept even without that.
            var isUnlocked = callButton != null &&
                callButton.isActiveAndEnabled &&
                callButton.GetType().GetField("active", GameMembers)?.GetValue(callButton) is bool active &&
                active;
            if (isUnlocked || hash == currentHash || hash == highestHash)
                landings.Add((hash, position));
        }
        if (landings.Count == 0)
        {
            LastDroneFailureCode = "drone_no_unlocked_landing";
            throw new ActionDispatchException(ActionResult.PermanentlyUnsupported,
                "No unlocked drone landing is available in this level.");
        }

        // The landing nearest in height anchors the search: within 6 units of the egg its height
        // is the reference, otherwise the egg's own height is.
        var nearest = landings.OrderBy(zone => Mathf.Abs(zone.Position.y - body.position.y)).First();
        var referenceHeight = Vector3.Distance(body.position, nearest.Position) <= 6f
            ? nearest.Position.y
            : body.position.y;
        // Example: reference y 10, landings at 9.95, 14 and 30, next true: 9.95 is excluded by the
        // 0.1 margin, candidates are 14 then 30, and the egg goes to 14.
        var candidates = landings
            .Where(zone => next ? zone.Position.y > referenceHeight + 0.1f : zone.Position.y < referenceHeight - 0.1f)
            .OrderBy(zone => Mathf.Abs(zone.Position.y - referenceHeight))
            .ToArray();
        if (candidates.Length == 0)
        {
            LastDroneFailureCode = next ? "drone_no_unlocked_next" : "drone_no_unlocked_previous";
            throw new ActionDispatchException(ActionResult.PermanentlyUnsupported,
                $"No unlocked {(next ? "next" : "previous")} drone landing is available.");
        }

        var destination = candidates[0];
        Teleport(body, destination.Position + Vector3.up * 1.2f);
        _log($"Moved player egg to {(next ? "next" : "previous")} unlocked drone landing {destination.Hash} at {body.position}.");
    }

    /// <summary>
    /// A missing GetEggCore, a null result or a destroyed core all end in the same unsupported
    /// error.
    /// </summary>
    private static object RequireEggCore()
    {
        var world = RequireGameSingleton("World");
        var method = world.GetType().GetMethod("GetEggCore", GameMembers, null, Type.EmptyTypes, null);
        var core = method?.Invoke(world, null);
        if (core is Object unityObject && unityObject)
            return core;
        throw new ActionDispatchException(ActionResult.PermanentlyUnsupported,
            "No active player egg is available to freeze.");
    }

    /// <summary>
    /// Resolves the type from Assembly-CSharp by name and accepts its public static instance field
    /// only if it holds a live Unity object.
    /// </summary>
    private static object RequireGameSingleton(string typeName)
    {
        var type = Type.GetType($"{typeName}, Assembly-CSharp", throwOnError: false);
        var instance = type?.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
        if (instance is Object unityObject && unityObject)
            return instance;

        throw new ActionDispatchException(ActionResult.PermanentlyUnsupported, $"{typeName} is not ready in this level.");
    }

    /// <summary>
    /// Searches the root's child components and then its parent components, inactive ones included,
    /// and calls the first parameterless method from methodNames it finds. The optional filter
    /// skips types whose name lacks the given text, ignoring case.
    /// </summary>
    private bool TryInvokeAllowed(GameObject root, string[] methodNames, string? componentTypeMustContain)
    {
        var components = root.GetComponentsInChildren<Component>(true)
            .Concat(root.GetComponentsInParent<Component>(true));
        foreach (var component in components)
        {
            if (component == null)
                continue;
            var type = component.GetType();
            if (componentTypeMustContain is not null &&
                type.Name.IndexOf(componentTypeMustContain, StringComparison.OrdinalIgnoreCase) < 0)
                continue;
            foreach (var methodName in methodNames)
            {
                var method = type.GetMethod(methodName, GameMembers, null, Type.EmptyTypes, null);
                if (method is null)
                    continue;
                method.Invoke(component, null);
                _log($"Invoked {type.FullName}.{methodName}().");
                return true;
            }
        }

        return false;
    }

    private static bool MatchesMarker(string? rawName, string[] tokens)
    {
        // Lowercases and keeps only letters and digits, so "Player_Spawn (1)" becomes
        // "playerspawn1" and matches "playerspawn" by prefix; a null name becomes empty and
        // matches no token.
        var normalized = new string((rawName ?? string.Empty)
            .Where(char.IsLetterOrDigit)
            .Select(char.ToLowerInvariant)
            .ToArray());
        return tokens.Any(token => normalized == token || normalized.StartsWith(token));
    }

    private static Vector3 RandomHorizontalDirection()
    {
        // A zero vector from insideUnitCircle normalizes to zero, and the result then points
        // straight up.
        var planar = Random.insideUnitCircle.normalized;
        // A y of 0.2..0.65 against a unit planar part tilts the direction up by about 11 to 33
        // degrees.
        return new Vector3(planar.x, Random.Range(0.2f, 0.65f), planar.y).normalized;
    }

    /// <summary>
    /// Both velocities are zeroed first so the egg arrives at rest.
    /// </summary>
    private static void Teleport(Rigidbody body, Vector3 destination)
    {
        body.velocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;
        body.position = destination;
    }

    /// <summary>
    /// Example: feature "skin" with SkinMethods lists all four allowed names in the message.
    /// </summary>
    private static ActionDispatchException Unsupported(string feature, string[] methods) =>
        new(ActionResult.PermanentlyUnsupported,
            $"This Egging On build exposes no supported {feature} method (allowed: {string.Join(", ", methods)}).");
}
