using System;

namespace TiktokCraft.ModCore;

/// <summary>
/// Thrown by an action handler to end the dispatch with a result other than GameError.
/// </summary>
public sealed class ActionDispatchException : Exception
{
    public ActionDispatchException(ActionResult result, string message) : base(message) => Result = result;

    public ActionResult Result { get; }
}
