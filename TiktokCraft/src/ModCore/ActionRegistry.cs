using System;
using System.Collections.Generic;
using System.Reflection;

namespace TiktokCraft.ModCore;

/// <summary>
/// Maps action ids to handlers and runs them behind the host gate.
/// </summary>
public sealed class ActionRegistry
{
    private readonly IHostGate _gate;
    private readonly Dictionary<string, (Action<CmdFrame> Handler, bool HostOnly)> _actions = new();

    public ActionRegistry(IHostGate gate) => _gate = gate;

    public void Register(string actionId, Action<CmdFrame> handler, bool hostOnly) => _actions[actionId] = (handler, hostOnly);

    /// <summary>
    /// Checks in order: a known action, the host gate for host-only actions, the scene; then runs
    /// the handler. A handler's exception becomes the reply's result and message.
    /// </summary>
    public (ActionResult Result, string? Message) Dispatch(CmdFrame cmd)
    {
        if (!_actions.TryGetValue(cmd.ActionId, out var action))
            return (ActionResult.PermanentlyUnsupported, $"Unknown action '{cmd.ActionId}'.");
        if (action.HostOnly && !_gate.IsHost)
            return (ActionResult.NotHost, "Only the host can run this action.");
        if (!_gate.SceneReady)
            return (ActionResult.SceneNotReady, "The game scene is not ready.");
        try
        {
            action.Handler(cmd);
            return (ActionResult.Success, null);
        }
        catch (ActionDispatchException ex)
        {
            return (ex.Result, ex.Message);
        }
        catch (Exception ex)
        {
            var cause = ex is TargetInvocationException { InnerException: { } inner } ? inner : ex;
            return (ActionResult.GameError, cause.Message);
        }
    }
}
