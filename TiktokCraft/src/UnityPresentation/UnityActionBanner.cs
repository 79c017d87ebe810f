/*
 * Draws a five-second banner at the top center of the screen naming the viewer and the action from
 * the last command. Show stores cleaned, length-limited text and an expiry time. Draw uses the
 * immediate-mode GUI, so it belongs in OnGUI; it builds its styles and textures lazily on first
 * draw. Dispose destroys the textures.
 */
using System;
using TiktokCraft.ModCore;
using UnityEngine;

namespace TiktokCraft.UnityPresentation;

internal sealed class UnityActionBanner
{
    private const float DurationSeconds = 5;
    private string _viewer = "Espectador";
    private string _action = "Acción";
    private float _expiresAt;
    private GUIStyle? _panel;
    private GUIStyle? _brand;
    private GUIStyle? _title;
    private Texture2D? _background;
    private Texture2D? _accent;

    public void Show(CmdFrame cmd)
    {
        if (cmd is null)
        {
            return;
        }

        _viewer = BoundedText(cmd.Meta?.DisplayName, "Espectador", 28);
        _action = BoundedText(cmd.ActionLabel, cmd.ActionId, 42);
        // Unscaled time keeps the five seconds the same when the game is paused or slowed.
        _expiresAt = Time.unscaledTime + DurationSeconds;
    }

    public void Draw()
    {
        // Only the Repaint event draws; the other OnGUI events in each frame would repeat the
        // work.
        if (_expiresAt <= Time.unscaledTime || UnityEngine.Event.current.type != EventType.Repaint)
        {
            return;
        }

        EnsureStyles();
        // The smaller of 460 pixels or the screen width minus 12 pixels per side; a screen 24
        // pixels wide or less draws nothing.
        var width = Mathf.Min(460f, Screen.width - 24f);
        if (width <= 0)
        {
            return;
        }

        var x = (Screen.width - width) * 0.5f;
        // GUI depth and color are global, so they are saved and put back around the draw.
        var oldDepth = GUI.depth;
        var oldColor = GUI.color;
        GUI.depth = -200;
        GUI.color = Color.white;
        GUI.Box(new Rect(x, 20f, width, 76f), GUIContent.none, _panel!);
        GUI.DrawTexture(new Rect(x, 20f, 4f, 76f), _accent!);
        GUI.Label(new Rect(x + 18f, 31f, width - 36f, 20f), "BELTADEX  /  " + _viewer, _brand!);
        GUI.Label(new Rect(x + 18f, 52f, width - 36f, 33f), _action, _title!);
        GUI.color = oldColor;
        GUI.depth = oldDepth;
    }

    private void EnsureStyles()
    {
        if (_panel is not null)
        {
            return;
        }
        _background = Solid(new Color(0.035f, 0.055f, 0.095f, 0.91f));
        _accent = Solid(new Color(0.05f, 0.84f, 0.94f, 1f));
        _panel = new GUIStyle(GUI.skin.box);
        _panel.normal.background = _background;
        _panel.border = new RectOffset(0, 0, 0, 0);
        _brand = new GUIStyle(GUI.skin.label)
        {
            fontSize = 13,
            fontStyle = FontStyle.Bold,
            richText = false,
            clipping = TextClipping.Clip
        };
        _brand.normal.textColor = new Color(0.32f, 0.94f, 1f);
        _title = new GUIStyle(GUI.skin.label)
        {
            fontSize = 22,
            fontStyle = FontStyle.Bold,
            richText = false,
            clipping = TextClipping.Clip
        };
        _title.normal.textColor = Color.white;
    }

    private static Texture2D Solid(Color color)
    {
        var texture = new Texture2D(1, 1);
        texture.SetPixel(0, 0, color);
        texture.Apply();
        return texture;
    }

    private static string BoundedText(string? value, string fallback, int maxLength)
    {
        if (string.IsNullOrWhiteSpace(value)) value = fallback;
        // Covers a blank fallback, so the result is never empty.
        if (string.IsNullOrWhiteSpace(value)) value = "Acción";
        var chars = value.Trim().ToCharArray();
        var clean = new char[Math.Min(chars.Length, maxLength)];
        var length = 0;
        for (var index = 0; index < chars.Length && length < maxLength; index++)
        {
            // Drops control characters and angle brackets and keeps at most maxLength characters,
            // e.g. the first 28 usable characters of a long viewer name.
            if (!char.IsControl(chars[index]) && chars[index] is not '<' and not '>') clean[length++] = chars[index];
        }
        // If everything was stripped, the fallback is cleaned the same way, with the literal
        // default as the last resort.
        return length == 0 ? BoundedText(fallback, "Acción", maxLength) : new string(clean, 0, length);
    }

    public void Dispose()
    {
        if (_background != null) UnityEngine.Object.Destroy(_background);
        if (_accent != null) UnityEngine.Object.Destroy(_accent);
        _background = null;
        _accent = null;
        // With _panel null, EnsureStyles rebuilds all styles and textures if the banner is drawn
        // again.
        _panel = null;
    }
}
