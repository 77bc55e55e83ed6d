/*
 * Streams ACME log entries from the server in the tab's ProxyServer settings and shows them newest
 * first in a list that can be filtered by domain. Activating the tab starts ReadLoop in the
 * background once. ReadLoop reads Client.AcmeLogStream, reconnects with a doubling delay of at
 * most 30 seconds, and reports progress through ConnectionStatus. Each entry is handed to the UI
 * thread and dropped if its Id was already seen. It then goes either to the top of Entries or,
 * while Paused, into a buffer that is flushed on resume. Entries never keeps more than MaxEntries
 * rows, and closing the tab cancels the loop.
 */
using Caliburn.Micro;
using WelnoTra.ProxyPlayground.Settings;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace WelnoTra.ProxyPlayground.ViewModels
{
    public class AcmeLogsViewModel : BaseTabViewModel<ProxyServer>
    {
        /// <summary>
        /// Upper bound on rows kept in Entries; the duplicate check remembers up to twice this many
        /// Ids.
        /// </summary>
        private const int MaxEntries = 2000;
        /// <summary>
        /// Sent on every connection attempt, so a reconnect may deliver entries already shown
        /// again; Append drops those by Id.
        /// </summary>
        private const int StreamHistory = 100;

        public override string DisplayName
        {
            get => $"Acme logs on {Settings.Omschrijving}";
            // Assignments are ignored, so the title always follows the current settings.
            set { }
        }
        public new ProxyServer Settings => (ProxyServer)base.Settings;

        public WelnoTraApiClient Client { get; private set; }

        public ObservableCollection<AcmeLogEntry> Entries { get; }

        private string _domainFilter = "";
        public string DomainFilter
        {
            get => _domainFilter;
            set
            {
                if (Equals(value, _domainFilter)) return;
                _domainFilter = value;
                NotifyOfPropertyChange(nameof(DomainFilter));
                // Re-runs the view's Filter over all rows; Entries itself is not changed, only
                // what the bound view shows.
                _entriesView.Refresh();
            }
        }

        private bool _paused;
        public bool Paused
        {
            get => _paused;
            set
            {
                if (Equals(value, _paused)) return;
                _paused = value;
                NotifyOfPropertyChange(nameof(Paused));
                // Resuming moves everything that arrived while paused into the list in one go.
                if (!value) FlushPausedBuffer();
            }
        }

        private string _connectionStatus = "";
        public string ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                if (Equals(value, _connectionStatus)) return;
                _connectionStatus = value;
                NotifyOfPropertyChange(nameof(ConnectionStatus));
            }
        }

        private readonly List<AcmeLogEntry> _pausedBuffer = new();
        /// <summary>
        /// Gives fast lookup for the duplicate check, while _seenIdsOrder records arrival order so
        /// the oldest Ids can be forgotten first.
        /// </summary>
        private readonly HashSet<string> _seenIds = new();
        private readonly Queue<string> _seenIdsOrder = new();

        private readonly ICollectionView _entriesView;

        public AcmeLogsViewModel(ProxyServer settings) : base(settings)
        {
            Entries = new ObservableCollection<AcmeLogEntry>();
            _entriesView = System.Windows.Data.CollectionViewSource.GetDefaultView(Entries);
            _entriesView.Filter = o => string.IsNullOrWhiteSpace(DomainFilter)
                || ((AcmeLogEntry)o).Domain.Contains(DomainFilter.Trim(), StringComparison.OrdinalIgnoreCase);

            Client = new WelnoTraApiClient(new WelnoTraApiOptions
            {
                ApiBaseUrl = settings.Url,
                ApiKey = settings.Username + settings.Password
            });
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // The null check keeps a repeated activation from starting a second loop; only a
            // closing deactivation resets _cts, so the next activation starts a new one.
            if (_cts == null)
            {
                _cts = new CancellationTokenSource();
                var ct = _cts.Token;
                // The task is discarded, so ReadLoop reports problems only through
                // ConnectionStatus.
                _ = Task.Run(() => ReadLoop(ct), ct);
            }
            return base.OnActivateAsync(cancellationToken);
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Switching away without closing keeps the stream running and entries keep arriving.
            if (close)
            {
                _cts?.Cancel();
                _cts = null;
            }
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        private CancellationTokenSource _cts;

        /// <summary>Connect to the log stream and pull entries until cancelled, with backoff on failure.</summary>
        private async Task ReadLoop(CancellationToken ct)
        {
            var backoff = TimeSpan.FromSeconds(1);
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    ConnectionStatus = "Connecting...";
                    await foreach (var entry in Client.AcmeLogStream(history: StreamHistory, cancellationToken: ct))
                    {
                        // Any delivered entry counts as a healthy connection, so the next failure
                        // waits only one second again.
                        backoff = TimeSpan.FromSeconds(1);
                        ConnectionStatus = "Live";
                        // Marshal onto the UI dispatcher; the receiving handler is sync but cheap (a few mutations).
                        this.OnUIThread(() => Append(entry));
                    }
                    // Reached when the stream ends without an error; the code then falls through
                    // to the same delay and retry.
                    ConnectionStatus = "Stream closed by server, reconnecting...";
                }
                // Only the loop's own token stops it; a timeout of the request or stream is
                // retried like any other lost connection.
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { break; }
                catch (Exception ex)
                {
                    // Shows the delay about to be used, before it is doubled below.
                    ConnectionStatus = $"Connection lost: {ex.Message} (retry in {backoff.TotalSeconds:0}s)";
                }
                try { await Task.Delay(backoff, ct); }
                catch (OperationCanceledException) { break; }
                // Successive failures wait 1, 2, 4, 8 and 16 seconds, then 32 is capped to 30 for
                // every later attempt.
                backoff = TimeSpan.FromSeconds(Math.Min(backoff.TotalSeconds * 2, 30));
            }
            ConnectionStatus = "Stopped";
        }

        private void Append(AcmeLogEntry entry)
        {
            // Entries without an Id skip the duplicate check and are always shown.
            if (!string.IsNullOrEmpty(entry.Id))
            {
                if (!_seenIds.Add(entry.Id)) return; // dedupe live stream vs replay
                // Once more than 4000 Ids are remembered, the oldest are forgotten, so a very old
                // entry replayed later would be shown again.
                _seenIdsOrder.Enqueue(entry.Id);
                while (_seenIdsOrder.Count > MaxEntries * 2) _seenIds.Remove(_seenIdsOrder.Dequeue());
            }

            // The duplicate check runs before the pause check, so buffered entries are remembered
            // too.
            if (Paused)
            {
                _pausedBuffer.Add(entry);
                return;
            }

            // Index 0 holds the newest entry, which lets TrimEntries drop the oldest from the end.
            Entries.Insert(0, entry);
            TrimEntries();
        }

        private void FlushPausedBuffer()
        {
            // Inserting each buffered entry at index 0 in arrival order leaves the latest one on
            // top; for a buffer a, b, c the list starts c, b, a.
            foreach (var entry in _pausedBuffer)
                Entries.Insert(0, entry);
            _pausedBuffer.Clear();
            // The buffer may hold more than MaxEntries, so the list is trimmed once after all
            // inserts.
            TrimEntries();
        }

        private void TrimEntries()
        {
            while (Entries.Count > MaxEntries)
                Entries.RemoveAt(Entries.Count - 1);
        }

        public void Clear()
        {
            // _seenIds is kept, so entries that were cleared will not come back if the stream
            // replays them.
            Entries.Clear();
            _pausedBuffer.Clear();
        }
    }
}
