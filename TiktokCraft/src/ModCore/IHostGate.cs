namespace TiktokCraft.ModCore;

/// <summary>
/// Tells the registry whether this game instance may run host-only actions and whether its scene
/// is ready for any action.
/// </summary>
public interface IHostGate
{
    bool IsHost { get; }
    bool SceneReady { get; }
}
