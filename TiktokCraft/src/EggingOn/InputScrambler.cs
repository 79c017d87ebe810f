using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace TiktokCraft.EggingOn;

/// <summary>
/// Negates Rewired.Player's axis reads for a while, through a Harmony postfix. The hooks are
/// installed on the first activation; without Rewired every activation reports false.
/// </summary>
public sealed class InputScrambler
{
    // Read by the static postfix; real time, so pausing does not stretch the scramble.
    private static float _scrambleEndsAt;
    private readonly Harmony _harmony;
    private readonly Action<string> _log;
    private bool? _hooked;

    public InputScrambler(Harmony harmony, Action<string> log)
    {
        _harmony = harmony;
        _log = log;
    }

    public bool Activate(float seconds)
    {
        _hooked ??= Hook();
        if (_hooked == false) return false;
        _scrambleEndsAt = Time.realtimeSinceStartup + seconds;
        return true;
    }

    private bool Hook()
    {
        var methods = AccessTools.TypeByName("Rewired.Player")?
            .GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .Where(method => method.Name is "GetAxis" or "GetAxisRaw" && method.ReturnType == typeof(float))
            .ToArray();
        if (methods is null || methods.Length == 0)
        {
            _log("Rewired.Player axis reads were not found; input scrambling has no hooks.");
            return false;
        }
        var postfix = new HarmonyMethod(typeof(InputScrambler).GetMethod(nameof(NegateAxis), BindingFlags.NonPublic | BindingFlags.Static));
        foreach (var method in methods)
            _harmony.Patch(method, postfix: postfix);
        _log($"Hooked {methods.Length} Rewired.Player axis reads.");
        return true;
    }

    private static void NegateAxis(ref float __result)
    {
        if (Time.realtimeSinceStartup < _scrambleEndsAt) __result = -__result;
    }
}
