using System;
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
        var reply = _reader.ReadLineAsync();
        for (var frame = 0; frame < 500 && !reply.IsCompleted; frame++)
        {
            EngineLoop.Step();
            Thread.Sleep(1);
        }
        Assert.True(reply.IsCompleted, "No reply to " + line);
        return JObject.Parse(reply.Result!);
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
