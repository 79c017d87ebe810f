using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TiktokCraft.Tests;

/// <summary>
/// A bridge's connection to a plugin's port; Send steps frames until the reply comes.
/// </summary>
public sealed class Channel : IDisposable
{
    private readonly TcpClient _client;
    private readonly StreamReader _reader;

    public Channel(int port)
    {
        _client = new TcpClient("127.0.0.1", port);
        _reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
    }

    public JObject Send(string line)
    {
        var bytes = Encoding.UTF8.GetBytes(line + "\n");
        _client.GetStream().Write(bytes, 0, bytes.Length);
        // Frames are stepped only until the plugin has written the reply, so no time passes after it.
        var clock = Stopwatch.StartNew();
        while (_client.Available == 0 && clock.Elapsed < TimeSpan.FromSeconds(10))
        {
            Thread.Sleep(2);
            EngineLoop.Step();
        }
        Assert.True(_client.Available > 0, "No reply to " + line);
        return JObject.Parse(_reader.ReadLine()!);
    }

    public static void Steps(float seconds)
    {
        for (var time = 0f; time < seconds; time += 1f / 60f) EngineLoop.Step();
    }

    public void Dispose()
    {
        _client.Dispose();
        EngineLoop.Reset();
    }
}
