/*
 * Tests the Egging On plugin end to end through its TCP port. Each test loads the level, adds the
 * plugin and connects a Channel, then sends frames and checks the reply's result and code and the
 * egg's Rigidbody and World state. Channel.Dispose resets the engine loop, so every test starts
 * from a fresh level. The last test drives ActionRegistry directly with a settable gate to pin its
 * check order.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Linq;
using TiktokCraft.EggingOn;
using TiktokCraft.ModCore;
using UnityEngine;
using Xunit;

namespace TiktokCraft.Tests;

/// <summary>
/// The Egging On plugin as the example joins it: the stand-in level, the plugin on a GameObject,
/// frames over its port.
/// </summary>
public sealed class EggingOnTests : IDisposable
{
    private readonly Channel _channel;
    private readonly Rigidbody _egg;

    public EggingOnTests()
    {
        EggingOnLevel.Load();
        // Adding the component runs Awake, which starts the listener before the Channel connects
        // on the fixed port.
        new GameObject("BepInEx_Manager").AddComponent<EggingOnPlugin>();
        _channel = new Channel(EggingOnPlugin.Port);
        _egg = World.instance.eggCore.GetComponent<Rigidbody>();
    }

    public void Dispose() => _channel.Dispose();

    private JObject Send(string actionId, string args = "{}") =>
        _channel.Send($"{{\"id\":\"7\",\"actionId\":\"{actionId}\",\"args\":{args}}}");

    private static void AssertReply(string result, JObject reply, string? code = null)
    {
        Assert.Equal(result, (string?)reply["result"]);
        Assert.Equal(code, (string?)reply["code"]);
    }

    [Fact]
    public void SlapPushesTheEggAndShowsTheBanner()
    {
        // A raw frame is used here so that actionLabel and meta.displayName reach the banner.
        var reply = _channel.Send("{\"id\":\"1\",\"actionId\":\"slap\",\"actionLabel\":\"Slap!\",\"meta\":{\"displayName\":\"Ann\"}}");

        // The exact line shows that the id is echoed and that code is null, because the plugin
        // clears the drone failure code before each dispatch.
        Assert.Equal("{\"id\":\"1\",\"result\":\"Success\",\"message\":null,\"code\":null}", reply.ToString(Newtonsoft.Json.Formatting.None));
        Assert.Equal(12f, _egg.velocity.magnitude, 3);
        Assert.Equal(new[] { "BELTADEX  /  Ann", "Slap!" }, EngineLoop.Labels);
        // Steps(5.1f) runs about 306 frames of 1/60 s; the test expects the banner to be gone by
        // then.
        Channel.Steps(5.1f);
        Assert.Empty(EngineLoop.Labels);
    }

    [Fact]
    public void SlapRandomPushesTheEggUpward()
    {
        AssertReply("Success", Send("slap_random"));
        Assert.Equal(12f, _egg.velocity.magnitude, 3);
        Assert.True(_egg.velocity.y > 0f);
    }

    [Fact]
    public void FreezeHoldsTheEggThenRestoresIt()
    {
        // The prior constraint and the non-zero velocity are set so the test can show that
        // freezing overwrites them and that the constraint is restored afterwards.
        _egg.constraints = RigidbodyConstraints.FreezeRotationY;
        _egg.velocity = Vector3.up;

        AssertReply("Success", Send("freeze", "{\"duration\":2}"));
        Assert.True(World.instance.eggCore.freeze);
        Assert.Equal(RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation, _egg.constraints);
        Assert.Equal(Vector3.zero, _egg.velocity);
        Channel.Steps(2.2f);
        Assert.False(World.instance.eggCore.freeze);
        Assert.Equal(RigidbodyConstraints.FreezeRotationY, _egg.constraints);
    }

    [Fact]
    public void RepeatedFreezeReplacesTheRemainingTime()
    {
        // The 5 s freeze has 4 s left when the 2 s freeze replaces it. At 1.5 s into the second
        // freeze the egg is still frozen, and at 2.2 s it is not. Had the longer time been kept,
        // it would still be frozen at 2.2 s.
        AssertReply("Success", Send("freeze", "{\"duration\":5}"));
        Channel.Steps(1f);
        AssertReply("Success", Send("freeze", "{\"duration\":2}"));
        Channel.Steps(1.5f);
        Assert.True(World.instance.eggCore.freeze);
        Channel.Steps(0.7f);
        Assert.False(World.instance.eggCore.freeze);
    }

    [Fact]
    public void ScrambleInputsNegatesRewiredAxesForFourSeconds()
    {
        var player = new Rewired.Player();
        // Set before the action so that the first read after it shows the negated value, -0.5.
        player.axes["Move Horizontal"] = 0.5f;

        AssertReply("Success", Send("scramble_inputs"));
        Assert.Equal(-0.5f, player.GetAxis("Move Horizontal"));
        Assert.Equal(-0.5f, player.GetAxisRaw("Move Horizontal"));
        Channel.Steps(4.1f);
        Assert.Equal(0.5f, player.GetAxis("Move Horizontal"));
    }

    [Fact]
    public void RandomTeleportLandsOnTheGroundNearby()
    {
        AssertReply("Success", Send("random_teleport"));
        var moved = _egg.position;
        Assert.Equal(1.2f, moved.y, 3);
        // Only the horizontal distance from the origin is bounded, to between 5 and 18, while the
        // height must be exactly 1.2.
        Assert.InRange(new Vector3(moved.x, 0, moved.z).magnitude, 5f, 18f);
    }

    [Fact]
    public void FullCrackCracksTheEgg()
    {
        AssertReply("Success", Send("full_crack"));
        Assert.True(World.instance.eggCore.yolkState);
    }

    [Fact]
    public void BombPushesNearbyCratesAway()
    {
        AssertReply("Success", Send("bomb"));
        foreach (var crate in UnityEngine.Object.FindObjectsOfType<Collider>())
        {
            if (crate.name != "Crate") continue;
            var away = crate.transform.position - _egg.position;
            var velocity = crate.attachedRigidbody.velocity;
            // The dot product of the crate's offset from the egg with the crate's velocity is
            // positive only when the crate moves away from the egg.
            Assert.True(away.x * velocity.x + away.y * velocity.y + away.z * velocity.z > 0f);
        }
    }

    [Fact]
    public void RandomSkinRecoloursTheEgg()
    {
        AssertReply("Success", Send("random_skin"));
        Assert.NotEqual(Color.white, _egg.GetComponent<Renderer>().material.color);
    }

    [Fact]
    public void TeleportStartGoesAboveTheStartMarker()
    {
        AssertReply("Success", Send("teleport_start"));
        Assert.Equal(new Vector3(0, 1.2f, -4), _egg.position);
    }

    [Fact]
    public void TeleportFinishGoesAboveTheFinishMarker()
    {
        AssertReply("Success", Send("teleport_finish"));
        Assert.Equal(new Vector3(0, 46.2f, 60), _egg.position);
    }

    [Fact]
    public void MarkersMatchByCleanedPrefix()
    {
        // With these extra objects, the expected results put the egg 1.2 above "Starter" at y -10,
        // not above "Restart", and above "Finish_Point (1)" at y 80, giving -8.8 and 81.2.
        new GameObject("Starter").transform.position = new Vector3(5, -10, 0);
        new GameObject("Restart").transform.position = new Vector3(5, -20, 0);
        new GameObject("Finish_Point (1)").transform.position = new Vector3(5, 80, 0);

        AssertReply("Success", Send("teleport_start"));
        Assert.Equal(new Vector3(5, -8.8f, 0), _egg.position);
        AssertReply("Success", Send("teleport_finish"));
        Assert.Equal(new Vector3(5, 81.2f, 0), _egg.position);
    }

    [Fact]
    public void DroneNextGoesToTheNextLanding()
    {
        AssertReply("Success", Send("drone_next"));
        Assert.Equal(new Vector3(10, 16.2f, 20), _egg.position);
    }

    [Fact]
    public void DronePreviousGoesToThePreviousLanding()
    {
        // Starting at the far landing's height, the previous landing is the middle one at (10,
        // 16.2, 20).
        _egg.position = new Vector3(20, 30.5f, 40);
        AssertReply("Success", Send("drone_previous"));
        Assert.Equal(new Vector3(10, 16.2f, 20), _egg.position);
    }

    [Fact]
    public void DroneSkipsLockedLandingsAndReportsFailureCodes()
    {
        // With the middle landing's call button off, drone_next from the start skips to the far
        // landing at (20, 31.2, 40).
        DronePaths.instance.splines[EggingOnLevel.MiddleLanding].callButton.active = false;
        AssertReply("Success", Send("drone_next"));
        Assert.Equal(new Vector3(20, 31.2f, 40), _egg.position);

        // There is no later landing, so the reply carries PermanentlyUnsupported with the failure
        // code in "code". After full_crack, drone_previous reports a different code.
        AssertReply("PermanentlyUnsupported", Send("drone_next"), "drone_no_unlocked_next");
        AssertReply("Success", Send("slap"));
        AssertReply("Success", Send("full_crack"));
        AssertReply("PermanentlyUnsupported", Send("drone_previous"), "drone_intact_egg_required");
    }

    [Fact]
    public void WithoutThePlayerEggActionsAreRefusedAsNotHost()
    {
        UnityEngine.Object.Destroy(World.instance.eggCore);
        // NotHost, not GameError, is expected. The registry returns NotHost only for a host-only
        // action whose gate reports no host, so slap must be host-only, and the gate is built on
        // the locator that finds the egg.
        AssertReply("NotHost", Send("slap"));
    }

    [Fact]
    public void BadLinesAreInvalidAndTheConnectionStaysOpen()
    {
        // Each case uses the same connection, so every reply also shows that the connection stayed
        // open. A non-numeric duration fails in CmdFrame's getter; "hello" fails to parse; a frame
        // without an actionId still gets its id "9" back; an unknown id is PermanentlyUnsupported.
        AssertReply("InvalidCommand", Send("freeze", "{\"duration\":\"abc\"}"));
        AssertReply("InvalidCommand", _channel.Send("hello"));
        var noAction = _channel.Send("{\"id\":\"9\",\"args\":{}}");
        AssertReply("InvalidCommand", noAction);
        Assert.Equal("9", (string?)noAction["id"]);
        AssertReply("PermanentlyUnsupported", Send("nope"));
    }

    [Fact]
    public void BannerCleansTheViewerAndFallsBack()
    {
        // The padded, bracketed display name comes out trimmed and stripped. The second frame
        // shows that an empty label falls back to the action id and an empty name to a fixed word.
        _channel.Send("{\"actionId\":\"slap\",\"actionLabel\":\"Slap!\",\"meta\":{\"displayName\":\"  <Ann>  \"}}");
        Assert.Equal("BELTADEX  /  Ann", EngineLoop.Labels[0]);
        _channel.Send("{\"actionId\":\"slap\",\"actionLabel\":\"\",\"meta\":{\"displayName\":\"\"}}");
        Assert.Equal(new[] { "BELTADEX  /  Espectador", "slap" }, EngineLoop.Labels);
    }

    private sealed class Gate : IHostGate
    {
        public bool IsHost { get; set; }
        public bool SceneReady { get; set; }
    }

    [Fact]
    public void RegistryChecksInOrderAndMapsExceptions()
    {
        // Both gate flags start false, so "host" stops at the host check and "any" passes it but
        // stops at the scene check.
        var gate = new Gate();
        var registry = new ActionRegistry(gate);
        registry.Register("host", _ => { }, hostOnly: true);
        registry.Register("any", _ => { }, hostOnly: false);
        registry.Register("invalid", _ => throw new ActionDispatchException(ActionResult.InvalidCommand, "bad"), hostOnly: false);
        registry.Register("boom", _ => throw new InvalidOperationException("boom"), hostOnly: false);
        registry.Register("wrapped", _ => throw new TargetInvocationException(new InvalidOperationException("inner")), hostOnly: false);
        (ActionResult, string?) Run(string id) => registry.Dispatch(new CmdFrame { ActionId = id });

        Assert.Equal(ActionResult.PermanentlyUnsupported, Run("nope").Item1);
        Assert.Equal(ActionResult.NotHost, Run("host").Item1);
        Assert.Equal(ActionResult.SceneNotReady, Run("any").Item1);
        gate.SceneReady = true;
        Assert.Equal((ActionResult.Success, null), Run("any"));
        Assert.Equal((ActionResult.InvalidCommand, "bad"), Run("invalid"));
        Assert.Equal((ActionResult.GameError, "boom"), Run("boom"));
        // A TargetInvocationException is unwrapped, so the message reported is the inner
        // exception's.
        Assert.Equal((ActionResult.GameError, "inner"), Run("wrapped"));
    }
}
