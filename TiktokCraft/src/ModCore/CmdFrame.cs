using System;
using Newtonsoft.Json.Linq;

namespace TiktokCraft.ModCore;

/// <summary>
/// One command frame from the bridge. The args getters return the fallback when the arg is missing
/// or null; a value that cannot be read as the type is an InvalidCommand.
/// </summary>
public sealed class CmdFrame
{
    public string? Id { get; set; }
    public string ActionId { get; set; } = "";
    public string? ActionLabel { get; set; }
    public JObject? Args { get; set; }
    public CmdMeta? Meta { get; set; }

    public int GetInt(string name, int fallback) => Get(name, fallback, "an integer");
    public float GetFloat(string name, float fallback) => Get(name, fallback, "a number");
    public string GetString(string name, string fallback) => Get(name, fallback, "a string");

    private T Get<T>(string name, T fallback, string kind)
    {
        var token = Args?[name];
        if (token is null || token.Type == JTokenType.Null) return fallback;
        try
        {
            return token.ToObject<T>()!;
        }
        catch (Exception)
        {
            throw new ActionDispatchException(ActionResult.InvalidCommand, $"Argument '{name}' must be {kind}.");
        }
    }
}

public sealed class CmdMeta
{
    public string? DisplayName { get; set; }
}
