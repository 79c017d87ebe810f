namespace TiktokCraft.ModCore;

/// <summary>
/// The outcome of one dispatched command, sent back by name in the reply's "result".
/// </summary>
public enum ActionResult
{
    Success,
    InvalidCommand,
    GameError,
    PermanentlyUnsupported,
    NotHost,
    SceneNotReady
}
