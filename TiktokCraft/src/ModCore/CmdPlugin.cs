using BepInEx;
using HarmonyLib;
using TiktokCraft.UnityPresentation;

namespace TiktokCraft.ModCore;

/// <summary>
/// What both game plugins share: the command channel dispatched on Unity's main thread in Update,
/// the banner after each Success, and the cleanup when the plugin is destroyed.
/// </summary>
public abstract class CmdPlugin : BaseUnityPlugin
{
    private readonly UnityActionBanner _banner = new();
    private Harmony? _harmony;
    private ActionRegistry? _registry;
    private CmdListener? _listener;

    protected void Listen(Harmony harmony, ActionRegistry registry, int port)
    {
        _harmony = harmony;
        _registry = registry;
        _listener = new CmdListener(port, Logger.LogInfo);
        _listener.Start();
    }

    /// <summary>
    /// Runs one command; the reply's code is null unless a game's plugin supplies one.
    /// </summary>
    protected virtual (ActionResult Result, string? Message, string? Code) Dispatch(ActionRegistry registry, CmdFrame cmd)
    {
        var (result, message) = registry.Dispatch(cmd);
        return (result, message, null);
    }

    private void Update() => _listener?.DispatchPending(cmd =>
    {
        var reply = Dispatch(_registry!, cmd);
        if (reply.Result == ActionResult.Success) _banner.Show(cmd);
        return reply;
    });

    private void OnGUI() => _banner.Draw();

    protected virtual void OnDestroy()
    {
        _listener?.Dispose();
        _banner.Dispose();
        _harmony?.UnpatchAll(_harmony.Id);
    }
}
