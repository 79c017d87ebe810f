using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using TiktokCraft.ModCore;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TiktokCraft.EggingOn;

/// <summary>
/// Finds the player egg's Rigidbody through the game's World singleton, by reflection.
/// </summary>
public sealed class PlayerEggLocator
{
    public bool TryFind([MaybeNullWhen(false)] out Rigidbody body)
    {
        body = null;
        var worldType = Type.GetType("World, Assembly-CSharp", throwOnError: false);
        var world = worldType?.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as Object;
        if (!world) return false;
        var core = worldType!.GetMethod("GetEggCore", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null)
            ?.Invoke(world, null) as Component;
        // A destroyed core compares equal to null, so only a live component is used.
        if (core == null) return false;
        body = core.GetComponent<Rigidbody>();
        return body != null;
    }

    public Rigidbody Require() =>
        TryFind(out var body) ? body : throw new ActionDispatchException(ActionResult.GameError, "The player egg is not available.");
}
