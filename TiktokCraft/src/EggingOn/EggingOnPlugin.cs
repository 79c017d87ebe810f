using BepInEx;
using HarmonyLib;
using TiktokCraft.ModCore;

namespace TiktokCraft.EggingOn;

/// <summary>
/// The Egging On plugin: BepInEx creates it, and Awake wires the actions to the command channel.
/// </summary>
[BepInPlugin("tiktokcraft.eggingon", "TiktokCraft Egging On", "1.0.0")]
public sealed class EggingOnPlugin : CmdPlugin
{
    public const int Port = 47232;
    private EggingOnActions? _actions;

    private void Awake()
    {
        var harmony = new Harmony("tiktokcraft.eggingon");
        var locator = new PlayerEggLocator();
        var registry = new ActionRegistry(new EggingOnHostGate(locator));
        _actions = new EggingOnActions(this, locator, harmony, Logger.LogInfo);
        _actions.Register(registry);
        Listen(harmony, registry, Port);
    }

    /// <summary>
    /// The reply's code is the drone failure code of this dispatch, if any.
    /// </summary>
    protected override (ActionResult Result, string? Message, string? Code) Dispatch(ActionRegistry registry, CmdFrame cmd)
    {
        _actions!.ClearDroneFailureCode();
        var (result, message) = registry.Dispatch(cmd);
        return (result, message, _actions.LastDroneFailureCode);
    }
}
