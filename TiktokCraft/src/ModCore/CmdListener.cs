/*
 * Runs a line protocol on the loopback address between background socket threads and the Unity
 * main thread. Start opens the listener and an accept thread, which starts one reader thread per
 * connection. Each reader puts every line, tagged with its client, on a shared concurrent queue.
 * DispatchPending drains that queue on the calling thread, parses and dispatches each frame, and
 * writes the reply back, so replies go out in queue order. Dispose stops the listener and closes
 * every tracked client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TiktokCraft.ModCore;

/// <summary>
/// The command channel on 127.0.0.1: one JSON frame a line, one reply line a frame on the same
/// connection and in order. Lines are read on background threads and queued; DispatchPending runs
/// the queue on the caller's thread, which is Unity's main thread.
/// </summary>
public sealed class CmdListener : IDisposable
{
    private readonly TcpListener _listener;
    private readonly Action<string> _log;
    // A null line marks a connection whose peer stopped sending; it is closed after its replies.
    private readonly ConcurrentQueue<(TcpClient Client, string? Line)> _pending = new();
    /// <summary>
    /// The accept thread, the main thread and Dispose all touch this list, so every access locks on
    /// the list itself.
    /// </summary>
    private readonly List<TcpClient> _clients = new();

    public CmdListener(int port, Action<string> log)
    {
        // Bound to the loopback address, so only processes on this machine can connect.
        _listener = new TcpListener(IPAddress.Loopback, port);
        _log = log;
    }

    public void Start()
    {
        _listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
        _log($"Listening for commands on {_listener.LocalEndpoint}.");
    }

    public void DispatchPending(Func<CmdFrame, (ActionResult Result, string? Message, string? Code)> dispatch)
    {
        // Keeps taking items while any are queued, so lines that arrive during this call are
        // handled in the same call.
        while (_pending.TryDequeue(out var item))
        {
            if (item.Line is null)
            {
                Close(item.Client);
                continue;
            }
            CmdFrame? cmd = null;
            try
            {
                // A line that is not a JSON object fails here and leaves cmd null, which the next
                // step turns into InvalidCommand.
                cmd = JObject.Parse(item.Line).ToObject<CmdFrame>();
            }
            catch (JsonException)
            {
            }
            var reply = string.IsNullOrEmpty(cmd?.ActionId)
                ? (ActionResult.InvalidCommand, "A frame must be a JSON object with an actionId.", null)
                : dispatch(cmd!);
            _log($"{cmd?.ActionId ?? "(invalid frame)"}: {reply.Result} {reply.Message}".TrimEnd());
            // The id is echoed whenever the line parsed, so a frame without an actionId still gets
            // its id back.
            var line = JsonConvert.SerializeObject(new { id = cmd?.Id, result = reply.Result.ToString(), message = reply.Message, code = reply.Code });
            try
            {
                var bytes = Encoding.UTF8.GetBytes(line + "\n");
                item.Client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex) when (ex is IOException or ObjectDisposedException or InvalidOperationException)
            {
                // Later queued lines for this client fail the same write and land here again;
                // Close tolerates a client that was already removed.
                Close(item.Client);
            }
        }
    }

    public void Dispose()
    {
        _listener.Stop();
        lock (_clients)
        {
            // ToArray is needed because Close removes from the list being looped over; Close's
            // lock on the same list re-enters without blocking.
            foreach (var client in _clients.ToArray()) Close(client);
        }
    }

    private void Accept()
    {
        try
        {
            while (true)
            {
                var client = _listener.AcceptTcpClient();
                lock (_clients) _clients.Add(client);
                new Thread(() => Read(client)) { IsBackground = true }.Start();
            }
        }
        catch (Exception ex) when (ex is SocketException or ObjectDisposedException or InvalidOperationException)
        {
            // Dispose stopped the listener.
        }
    }

    private void Read(TcpClient client)
    {
        try
        {
            var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
            string? line;
            while ((line = reader.ReadLine()) is not null)
                _pending.Enqueue((client, line));
            _pending.Enqueue((client, null));
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or InvalidOperationException)
        {
            // The connection was closed.
        }
    }

    private void Close(TcpClient client)
    {
        lock (_clients) _clients.Remove(client);
        client.Close();
    }
}
