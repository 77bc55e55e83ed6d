/*
 * Streams log entries for one proxy server into a newest-first list. Activation starts a
 * background ReadLoop that reads the stream, reconnects with growing delays, and posts each entry
 * to the UI thread. There Append drops repeated ids and either shows the row or buffers it while
 * Paused. The list is capped at MaxEntries with the oldest rows dropped first, and a collection
 * view filters rows by MinimumLevel. Closing the tab cancels the loop's token.
 */
using Caliburn.Micro;
using WelnoTra.ProxyPlayground.Settings;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace WelnoTra.ProxyPlayground.ViewModels;

public class LogsViewModel : BaseTabViewModel<ProxyServer>
{
    /// <summary>
    /// Cap on displayed rows; the seen-id memory below holds twice this, 4000 ids.
    /// </summary>
    private const int MaxEntries = 2000;
    /// <summary>
    /// History count passed to LogStream on every connect, including each reconnect.
    /// </summary>
    private const int StreamHistory = 100;

    private readonly ICollectionView _entriesView;

    /// <summary>Severity floor for the displayed rows; Trace includes everything.</summary>
    public string[] Levels { get; } = ["Trace", "Debug", "Info", "Warn", "Error", "Fatal"];

    private string _minimumLevel = "Trace";
    public string MinimumLevel
    {
        get => _minimumLevel;
        set
        {
            if (Equals(value, _minimumLevel))
                return;
            _minimumLevel = value;
            NotifyOfPropertyChange();
            // Refresh re-runs the filter over every row, so the new floor also applies to rows
            // already listed.
            _entriesView.Refresh();
        }
    }

    private bool _paused;
    /// <summary>When paused, incoming lines are buffered rather than shown, so the list stops moving while you read one line.</summary>
    public bool Paused
    {
        get => _paused;
        set
        {
            if (Equals(value, _paused))
                return;
            _paused = value;
            NotifyOfPropertyChange();

            // Resuming shows everything that arrived while paused.
            if (!value)
                FlushPausedBuffer();
        }
    }

    private string _connectionStatus = "";
    public string ConnectionStatus
    {
        get => _connectionStatus;
        set
        {
            if (Equals(value, _connectionStatus))
                return;
            _connectionStatus = value;
            NotifyOfPropertyChange();
        }
    }

    public override string DisplayName
    {
        get => "Logs on " + Settings.Omschrijving;
        set { }
    }

    public ProxyServer Settings => (ProxyServer)base.Settings;
    public WelnoTraApiClient Client { get; private set; }

    public ObservableCollection<LogEntryViewModel> Entries { get; }

    private readonly List<LogEntryViewModel> _pausedBuffer = [];
    // Reconnects replay the buffered history again, so remember which rows are already
    // on screen and drop the repeats. Bounded to twice the number of displayed rows.
    private readonly HashSet<string> _seenIds = [];
    private readonly Queue<string> _seenIdsOrder = [];

    public LogsViewModel(ProxyServer settings) : base(settings)
    {
        Entries = [];
        _entriesView = CollectionViewSource.GetDefaultView(Entries);
        // A row passes when its level ranks at or above the floor. Unknown level text ranks as
        // Info (2), so with MinimumLevel Warn (3) such a row is hidden while Warn, Error and Fatal
        // rows show.
        _entriesView.Filter = o => LevelValue(((LogEntryViewModel)o).Entity.LogLevel) >= LevelValue(MinimumLevel);

        // The API key is the username and password joined without a separator.
        Client = new WelnoTraApiClient(new WelnoTraApiOptions
        {
            ApiBaseUrl = settings.Url,
            ApiKey = settings.Username + settings.Password
        }, null);
    }

    private CancellationTokenSource _cts;

    protected override Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // The token source lives from first activation until close, so returning to the tab does
        // not start a second reader; a plain deactivation leaves it reading.
        if (_cts == null)
        {
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;
            _ = Task.Run(() => ReadLoop(ct), ct);
        }

        return base.OnActivateAsync(cancellationToken);
    }

    protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        // The loop exits at its next await on the token and then sets the status to Stopped.
        if (close)
        {
            _cts?.Cancel();
            _cts = null;
        }

        await base.OnDeactivateAsync(close, cancellationToken);
    }

    private async Task ReadLoop(CancellationToken ct)
    {
        var backoff = TimeSpan.FromSeconds(1);

        while (!ct.IsCancellationRequested)
        {
            try
            {
                ConnectionStatus = "Connecting...";
                await foreach (var entry in Client.LogStream(StreamHistory, ct))
                {
                    backoff = TimeSpan.FromSeconds(1);
                    ConnectionStatus = "Live";

                    // Hand the row over on the UI thread; the collection is observed by a view.
                    OnUIThread(() => Append(entry));
                }

                // A stream that ends without error still waits out the delay below before
                // reconnecting.
                ConnectionStatus = "Stream closed by server, reconnecting...";
            }
            // Only the loop's own token stops it; a timeout of the request or stream is retried
            // like any other lost connection.
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                // A failed connection should not take the tab down - show it and retry.
                ConnectionStatus = $"Connection lost: {ex.Message} (retry in {backoff.TotalSeconds:0}s)";
            }

            try
            {
                await Task.Delay(backoff, ct);
            }
            catch (OperationCanceledException)
            {
                break;
            }

            // Delays run 1, 2, 4, 8, 16 and then 30 seconds, the cap, because 16 doubled to 32 is
            // clamped. Any received entry resets it to 1 second.
            backoff = TimeSpan.FromSeconds(Math.Min(backoff.TotalSeconds * 2, 30));
        }

        ConnectionStatus = "Stopped";
    }

    private void Append(LogEntry entry)
    {
        // Entries without an Id skip duplicate detection and are always added.
        if (!string.IsNullOrEmpty(entry.Id))
        {
            if (!_seenIds.Add(entry.Id))
                return;

            _seenIdsOrder.Enqueue(entry.Id);
            // Once more than 4000 ids are remembered, the oldest are forgotten first, so a much
            // older entry replayed later would appear again.
            while (_seenIdsOrder.Count > MaxEntries * 2)
                _seenIds.Remove(_seenIdsOrder.Dequeue());
        }

        var vm = new LogEntryViewModel(entry);

        // The id is already recorded at this point, so a replay during the pause does not
        // duplicate the buffered row.
        if (Paused)
        {
            _pausedBuffer.Add(vm);
            return;
        }

        Entries.Insert(0, vm);
        TrimEntries();
    }

    private void FlushPausedBuffer()
    {
        // Buffered rows are in arrival order, and inserting each at the top leaves the newest
        // first: a buffer A, B, C ends as C, B, A above the earlier rows.
        foreach (var vm in _pausedBuffer)
            Entries.Insert(0, vm);

        _pausedBuffer.Clear();
        TrimEntries();
    }

    private void TrimEntries()
    {
        // Removes from the end, where the oldest rows sit; the paused buffer is not trimmed until
        // it is flushed.
        while (Entries.Count > MaxEntries)
            Entries.RemoveAt(Entries.Count - 1);
    }

    /// <summary>
    /// Seen ids are kept, so history replayed by a later reconnect does not bring cleared rows
    /// back.
    /// </summary>
    public void Clear()
    {
        Entries.Clear();
        _pausedBuffer.Clear();
    }

    private static int LevelValue(string level) => level switch
    {
        "Trace" => 0,
        "Debug" => 1,
        "Info" => 2,
        "Warn" => 3,
        "Error" => 4,
        "Fatal" => 5,
        _ => 2,
    };
}
