// Part of the stand-in WelnoTra API server (see ApiServer.cs): an in-memory log that can be
// queried and followed as Server-Sent Events.
using System.Text.Json;
using System.Threading.Channels;

namespace WelnoTra.Stubs;

public class Feed<T>
{
    private static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(15);

    private readonly List<T> _entries = new();
    private readonly List<ChannelWriter<T>> _listeners = new();

    public void Write(T entry)
    {
        lock (_entries)
        {
            _entries.Add(entry);
            foreach (var listener in _listeners)
            {
                listener.TryWrite(entry);
            }
        }
    }

    /// <summary>
    /// The last <paramref name="take"/> entries that pass the filter, oldest first.
    /// </summary>
    public List<T> Query(Func<T, bool> filter, int take)
    {
        lock (_entries)
        {
            return _entries.Where(filter).TakeLast(Math.Max(take, 0)).ToList();
        }
    }

    /// <summary>
    /// Sends the last <paramref name="history"/> entries that pass the filter, then each new one,
    /// as Server-Sent Events, with a comment line as keep-alive, until the client goes away.
    /// </summary>
    public async Task StreamAsync(HttpContext context, Func<T, bool> filter, int history, JsonSerializerOptions json)
    {
        var ct = context.RequestAborted;
        var channel = Channel.CreateUnbounded<T>();
        Task WriteEvent(T entry) => context.Response.WriteAsync("data: " + JsonSerializer.Serialize(entry, json) + "\n\n", ct);
        List<T> past;
        lock (_entries)
        {
            past = Query(filter, history);
            _listeners.Add(channel.Writer);
        }

        try
        {
            context.Response.ContentType = "text/event-stream";
            foreach (var entry in past)
            {
                await WriteEvent(entry);
            }
            await context.Response.Body.FlushAsync(ct);

            while (!ct.IsCancellationRequested)
            {
                using var wait = CancellationTokenSource.CreateLinkedTokenSource(ct);
                wait.CancelAfter(KeepAlive);
                try
                {
                    await channel.Reader.WaitToReadAsync(wait.Token);
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                    await context.Response.WriteAsync(":\n\n", ct);
                    await context.Response.Body.FlushAsync(ct);
                    continue;
                }

                while (channel.Reader.TryRead(out var entry))
                {
                    if (filter(entry))
                    {
                        await WriteEvent(entry);
                    }
                }
                await context.Response.Body.FlushAsync(ct);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            lock (_entries)
            {
                _listeners.Remove(channel.Writer);
            }
        }
    }
}
