/*
 * Lists, filters and manages the websites of one proxy server through the web API client, as a
 * Caliburn.Micro tab view model. Every command (new, edit, copy, delete, certificate download, zip
 * upload and delete) disables the form, calls the API, shows any exception, re-enables the form
 * and then reloads the whole list with Refresh. Filtering runs on the default collection view of
 * Entities: the filter setters push into a subject that is throttled and observed on the
 * construction-time synchronization context before the view is refreshed. CheckDns resolves the
 * server addresses once, then checks up to eight websites at a time and writes the results back on
 * the UI thread. Closing the tab cancels a running DNS check, ends the filter subscription and
 * closes the ACME log view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using WelnoTra.ProxyPlayground.Tools.DnsCheck;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;
using Microsoft.Win32;
using Caliburn.Micro;
using DnsChecker = WelnoTra.ProxyPlayground.Tools.DnsCheck.DnsChecker;
using DnsLookup = WelnoTra.ProxyPlayground.Tools.DnsCheck.DnsLookup;
using Server = WelnoTra.WebApi.Models.Server;
using ProxyServer = WelnoTra.ProxyPlayground.Settings.ProxyServer;
using IOPath = System.IO.Path;

namespace WelnoTra.ProxyPlayground.ViewModels
{
    public class WebsitesViewModel: BaseTabViewModel<ProxyServer>
    {
        public override string DisplayName
        {
            // The title always comes from the server settings; the empty setter ignores any value
            // assigned to it.
            get => $"Websites on {Settings.Omschrijving}";
            set { }
        }

        /// <summary>
        /// Hides the base property with the same instance cast to ProxyServer, so callers get the
        /// typed settings.
        /// </summary>
        public new ProxyServer Settings => (ProxyServer)base.Settings;

        public WelnoTraApiClient Client { get; private set; }

        public ObservableCollection<WebsiteViewModel> Entities { get; private set; }

        WebsiteViewModel _selectedEntity;
        /// <summary>
        /// The Can* properties below all depend on the selection, so each change re-raises them and
        /// the bound buttons update their enabled state.
        /// </summary>
        public WebsiteViewModel SelectedEntity
        {
            get => _selectedEntity;
            set
            {
                if (Equals(value, _selectedEntity)) return;
                _selectedEntity = value;
                NotifyOfPropertyChange(nameof(SelectedEntity));

                NotifyOfPropertyChange(() => CanEdit);
                NotifyOfPropertyChange(() => CanCopy);
                NotifyOfPropertyChange(() => CanDelete);
                NotifyOfPropertyChange(() => CanDownloadCertificate);
                NotifyOfPropertyChange(() => CanUploadZip);
                NotifyOfPropertyChange(() => CanDeleteZip);
            }
        }

        List<WebsiteViewModel> _selectedEntities;
        /// <summary>
        /// Never returns null: the first read creates an empty list. Delete and CheckDns switch to
        /// their multi-item path only when more than one item is in it.
        /// </summary>
        public List<WebsiteViewModel> SelectedEntities
        {
            get => _selectedEntities ?? (_selectedEntities = new List<WebsiteViewModel>());
            set
            {
                if (Equals(value, _selectedEntities)) return;
                _selectedEntities = value;
                NotifyOfPropertyChange(nameof(SelectedEntities));
                NotifyOfPropertyChange(() => CanEdit);
                NotifyOfPropertyChange(() => CanCopy);
                NotifyOfPropertyChange(() => CanDelete);
                NotifyOfPropertyChange(() => CanDownloadCertificate);
                NotifyOfPropertyChange(() => CanUploadZip);
                NotifyOfPropertyChange(() => CanDeleteZip);
            }
        }

        /// <summary>
        /// Websites view, filtered by hostname and tags.
        /// </summary>
        readonly ICollectionView _entitiesView;
        /// <summary>
        /// Kept so that OnDeactivateAsync can end the throttled filter pipeline when the tab
        /// closes.
        /// </summary>
        readonly IDisposable _filterSubscription;

        /// <summary>
        /// Filter edits within 300 ms of each other cause a single view refresh, issued 300 ms
        /// after the last one.
        /// </summary>
        static readonly TimeSpan FilterDebounce = TimeSpan.FromMilliseconds(300);
        readonly Subject<Unit> _filterChanged = new();

        string _hostnameFilter = "";
        string _tagFilter = "";

        /// <summary>
        /// Must run on a thread that has a SynchronizationContext (the UI thread), because
        /// ObserveOn captures SynchronizationContext.Current here and the filtered view may only be
        /// refreshed there.
        /// </summary>
        public WebsitesViewModel(ProxyServer settings) : base(settings)
        {
            Entities = new ObservableCollection<WebsiteViewModel>();
            _entitiesView = CollectionViewSource.GetDefaultView(Entities);
            _entitiesView.Filter = FilterEntity;
            // Raised whenever rows are added or removed, so the "x of y" summary follows reloads
            // as well as filter changes.
            _entitiesView.CollectionChanged += (_, _) => NotifyOfPropertyChange(() => FilterSummary);
            _filterSubscription = _filterChanged
                .Throttle(FilterDebounce)
                .ObserveOn(SynchronizationContext.Current!)
                .Subscribe(_ => ApplyFilters());
            Client = new WelnoTraApiClient(new WelnoTraApiOptions
            {
                ApiBaseUrl = settings.Url,
                ApiKey = settings.Username + settings.Password
            });

            // The first load starts here, and the constructor returns before the API call
            // completes.
            Refresh();
        }

        /// <summary>
        /// Reload the grid with data from the server.
        /// </summary>
        public async void Refresh()
        {
            // FormEnabled stays false during the call. The list is only cleared after WebsiteGet
            // succeeds, so a failed load keeps the rows already shown.
            FormEnabled = false;
            try
            {
                var entities = await Client.WebsiteGet();
                Entities.Clear();
                // Rows are sorted with HostnameComparer on every load; Add on its own appends at
                // the end, which is why the commands below always reload afterwards.
                foreach (var entity in entities.OrderBy(e => e.Hostname, new Tools.HostnameComparer()))
                {
                    Entities.Add(new WebsiteViewModel(entity));
                }
            }
            catch (Exception x)
            {
                App.ShowException(ExceptionTitle, x);
            }
            finally
            {
                FormEnabled = true;
            }
        }

        /// <returns>True if user pressed OK, False if canceled</returns>
        private async Task<bool> EditInWindow(WebsiteViewModel entityVm)
        {
            // ShowDialogAsync returns a nullable bool; both false and null (a window closed
            // without a result) count as cancel.
            var dialogResult = await IoC.Get<IWindowManager>().ShowDialogAsync(entityVm);
            return dialogResult == true;
        }

        /// <summary>
        /// Create a new item via a form
        /// </summary>
        public async void New()
        {
            // A blank Website is edited in the dialog; nothing is sent to the server when the
            // dialog is cancelled.
            var entityVm = new WebsiteViewModel(new Website());
            if (!await EditInWindow(entityVm))
            {
                return;
            }

            FormEnabled = false;

            try
            {
                var created = await Client.WebsitePost(entityVm.Entity);
                Entities.Add(new WebsiteViewModel(created));
            }
            catch (Exception x)
            {
                // A failed create still falls through to re-enable the form and reload, so the
                // grid shows the server's state.
                App.ShowException("Create failed", x);
            }

            FormEnabled = true;
            Refresh();
        }

        /// <summary>
        /// Edit an item via a form. If <paramref name="entityVm"/> is null,<br/>
        /// the selected item will be edited.
        /// </summary>
        public async void Edit(WebsiteViewModel entityVm = null)
        {
            entityVm = entityVm ?? SelectedEntity;
            if (entityVm == null) return;

            // Editing works on a clone, so cancelling the dialog leaves the row in the grid
            // unchanged.
            WebsiteViewModel copy = entityVm.Clone();
            if (!await EditInWindow(copy))
            {
                return;
            }

            FormEnabled = false;

            try
            {
                var changed = await Client.WebsitePut(copy.Entity);
                // The changed item takes the old row's place; the Refresh below then replaces the
                // whole list.
                Entities.Remove(entityVm);
                Entities.Add(new WebsiteViewModel(changed));
            }
            catch (Exception x)
            {
                App.ShowException("Update failed", x);
            }

            FormEnabled = true;
            Refresh();
        }

        public bool CanEdit => SelectedEntity != null;

        /// <summary>
        /// Create a copy of an existing item via a form
        /// </summary>
        public async void Copy()
        {
            WebsiteViewModel entityVm = SelectedEntity;
            if (entityVm == null) return;

            // The clone of the selected website is posted as a new item; the original is not
            // changed.
            WebsiteViewModel copy = entityVm.Clone();
            if (!await EditInWindow(copy))
            {
                return;
            }

            FormEnabled = false;

            try
            {
                var created = await Client.WebsitePost(copy.Entity);
                Entities.Add(new WebsiteViewModel(created));
            }
            catch (Exception x)
            {
                App.ShowException("Create failed", x);
            }

            FormEnabled = true;
            Refresh();
        }

        public bool CanCopy => SelectedEntity != null;

        /// <summary>
        /// Delete a selected item. After deleting the grid will be reloaded.
        /// </summary>
        public async void Delete()
        {
            WebsiteViewModel entityVm = SelectedEntity;
            if (entityVm == null) return;

            FormEnabled = false;

            try
            {
                // With more than one row selected, the whole selection is deleted after a single
                // confirmation. A single row is deleted without asking.
                if (SelectedEntities.Count > 1)
                {
                    if (MessageBox.Show("Are you sure to delete all selected items?", "BE AWARE", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        FormEnabled = true;
                        return;
                    }

                    // Copied to an array first, so the selection list is not read while rows are
                    // removed from Entities.
                    WebsiteViewModel[] entities = SelectedEntities.ToArray();
                    foreach (var item in entities)
                    {
                        // Deletes run one at a time. If one fails, the loop stops at that item,
                        // the items deleted before it stay deleted, and the reload below shows
                        // what remains.
                        await Client.WebsiteDelete(item.Entity.Id);
                        Entities.Remove(item);
                    }
                }
                else
                {
                    await Client.WebsiteDelete(entityVm.Entity.Id);
                    Entities.Remove(entityVm);
                }
            }
            catch (Exception x)
            {
                App.ShowException("Delete failed", x);
            }

            FormEnabled = true;
            Refresh();
        }

        public bool CanDelete => SelectedEntity != null;

        /// <summary>
        /// Download the pem certificate key and certificate.
        /// </summary>
        public async void DownloadCertificate()
        {
            WebsiteViewModel vm = SelectedEntity;
            if (vm == null) return;

            FormEnabled = false;

            try
            {
                var cert = await Client.WebsiteCertificateGetById(vm.Entity.Id);
                // A certificate is only offered when it is active and both PEM parts are
                // non-blank.
                if (cert.State != CertificateStates.Active ||
                    string.IsNullOrWhiteSpace(cert.PemCertificate) ||
                    string.IsNullOrWhiteSpace(cert.PemCertificateKey))
                {
                    MessageBox.Show($"No pem certificate available");
                    FormEnabled = true;
                    return;
                }

                SaveFileDialog dialog = new();
                dialog.Filter = "Certificate file (*.crt)|*.crt|All files|*.*";
                dialog.FileName = $"{cert.Hostname}.crt";

                // Two independent save dialogs follow, the certificate first and then the key.
                // Cancelling one does not skip the other.
                if (dialog.ShowDialog() == true)
                {
                    File.WriteAllText(dialog.FileName, cert.PemCertificate);
                }

                dialog.Filter = "Certificate key file (*.key)|*.key|All files|*.*";
                dialog.FileName = IOPath.ChangeExtension(dialog.FileName, ".key");

                if (dialog.ShowDialog() == true)
                {
                    File.WriteAllText(dialog.FileName, cert.PemCertificateKey);
                }
            }
            catch (Exception x)
            {
                App.ShowException("Download certificate failed", x);
            }

            FormEnabled = true;
            Refresh();
        }

        public bool CanDownloadCertificate => SelectedEntity != null;

        /// <summary>
        /// Upload a zip with website data for the selected website.
        /// </summary>
        public async void UploadZip()
        {
            WebsiteViewModel vm = SelectedEntity;
            if (vm == null) return;

            // The file is chosen before the form is disabled; cancelling the dialog returns
            // without any API call or reload.
            OpenFileDialog dialog = new();
            dialog.Filter = "Zip archive (*.zip)|*.zip|All files|*.*";
            dialog.Title = $"Upload website zip for {vm.Entity.Hostname}";

            if (dialog.ShowDialog() != true) return;

            FormEnabled = false;

            try
            {
                string filename = IOPath.GetFileName(dialog.FileName);
                byte[] data = await File.ReadAllBytesAsync(dialog.FileName);
                await Client.WebsiteUploadWebsiteData(vm.Entity.Id, filename, data);
                // Integer division rounds the size down to whole kilobytes: 1,536,000 bytes shows
                // as "1,500 KB", and a 500-byte file shows as "0 KB".
                MessageBox.Show($"Uploaded {filename} ({data.Length / 1024:N0} KB) to {vm.Entity.Hostname}",
                                "Upload website zip");
            }
            catch (Exception x)
            {
                App.ShowException("Upload website zip failed", x);
            }

            FormEnabled = true;
            Refresh();
        }

        public bool CanUploadZip => SelectedEntity != null;

        /// <summary>
        /// Delete the uploaded website zip of the selected website.
        /// </summary>
        public async void DeleteZip()
        {
            WebsiteViewModel vm = SelectedEntity;
            if (vm == null) return;

            if (MessageBox.Show($"Delete the uploaded website zip of {vm.Entity.Hostname}?", "Delete website zip",
                                MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            FormEnabled = false;

            try
            {
                await Client.WebsiteDeleteWebsiteData(vm.Entity.Id);
            }
            catch (Exception x)
            {
                App.ShowException("Delete website zip failed", x);
            }

            FormEnabled = true;
            Refresh();
        }

        /// <summary>
        /// Enabled only for a selected website whose entity reports uploaded data; with no
        /// selection the null-conditional yields null, which is not true.
        /// </summary>
        public bool CanDeleteZip => SelectedEntity?.Entity.HasWebsiteData == true;

        /// <summary>
        /// Text the hostname must contain (case insensitive).
        /// </summary>
        public string HostnameFilter
        {
            get => _hostnameFilter;
            set
            {
                if (Equals(value, _hostnameFilter)) return;
                // A null value is stored as an empty string, so FilterEntity can call Trim and
                // Split without null checks.
                _hostnameFilter = value ?? "";
                NotifyOfPropertyChange(nameof(HostnameFilter));
                // The view is not refreshed here; the change goes through the throttled subject
                // and is applied on the UI thread.
                ScheduleApplyFilters();
            }
        }

        /// <summary>
        /// Tags to filter on, separated by whitespace. Each tag is matched as a<br/>
        /// case insensitive word prefix: "prod" matches "production".
        /// </summary>
        public string TagFilter
        {
            get => _tagFilter;
            set
            {
                if (Equals(value, _tagFilter)) return;
                _tagFilter = value ?? "";
                NotifyOfPropertyChange(nameof(TagFilter));
                ScheduleApplyFilters();
            }
        }

        /// <summary>
        /// Whitespace-only filter text counts as no filter, matching FilterEntity, which trims the
        /// hostname text and drops empty tag terms.
        /// </summary>
        public bool HasFilter => !string.IsNullOrWhiteSpace(HostnameFilter) ||
                                 !string.IsNullOrWhiteSpace(TagFilter);

        /// <summary>
        /// Shows how many of the loaded websites are visible, e.g. "3 of 120".
        /// </summary>
        public string FilterSummary => HasFilter ? $"{_entitiesView.Cast<object>().Count()} of {Entities.Count}" : "";

        /// <summary>
        /// Remove both filters.
        /// </summary>
        public void ClearFilters()
        {
            // The setters also schedule a debounced pass; ApplyFilters below makes the cleared
            // state visible at once.
            HostnameFilter = "";
            TagFilter = "";
            ApplyFilters();
        }

        private void ScheduleApplyFilters()
        {
            _filterChanged.OnNext(Unit.Default);
        }

        private void ApplyFilters()
        {
            // Re-runs FilterEntity on every row; HasFilter and FilterSummary are computed
            // properties and have to be re-raised explicitly.
            _entitiesView.Refresh();
            NotifyOfPropertyChange(() => HasFilter);
            NotifyOfPropertyChange(() => FilterSummary);
        }

        private bool FilterEntity(object item)
        {
            // Items that are not website rows are never hidden.
            if (item is not WebsiteViewModel vm) return true;

            string hostname = HostnameFilter.Trim();
            // The hostname test is a case-insensitive substring match: "shop" matches
            // "webshop.example.org". A null hostname is treated as empty, so it fails any
            // non-empty filter.
            if (hostname.Length > 0 &&
                (vm.Entity.Hostname ?? "").IndexOf(hostname, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }

            // A null separator array splits on whitespace. With RemoveEmptyEntries, "  prod   web
            // " yields the two terms "prod" and "web".
            string[] tags = TagFilter.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries |
                                                           StringSplitOptions.TrimEntries);
            // Every term must match some tag (AND), and a term matches a tag that starts with it.
            // Tags ["production", "webshop"] pass the filter "prod web", while tags ["production"]
            // fail it.
            foreach (var term in tags)
            {
                bool matches = vm.Entity.Tags.Any(tag => tag.StartsWith(term, StringComparison.OrdinalIgnoreCase));
                if (!matches) return false;
            }

            return true;
        }

        private bool _isCheckingDns;
        public bool IsCheckingDns
        {
            get => _isCheckingDns;
            private set
            {
                // The DNS check button is bound to CanCheckDns, so it is re-raised together with
                // this flag.
                if (Equals(value, _isCheckingDns)) return;
                _isCheckingDns = value;
                NotifyOfPropertyChange(nameof(IsCheckingDns));
                NotifyOfPropertyChange(() => CanCheckDns);
            }
        }

        /// <summary>
        /// Belongs to the most recently started check; a newer run replaces it, and
        /// OnDeactivateAsync cancels it.
        /// </summary>
        CancellationTokenSource? _dnsCts;

        public async void CheckDns()
        {
            // Starting a new check cancels one still running. Each run keeps its own token source
            // in cts, so the older run's finally can tell that it has been replaced.
            _dnsCts?.Cancel();
            CancellationTokenSource cts = new();
            _dnsCts = cts;
            CancellationToken ct = cts.Token;
            IsCheckingDns = true;

            try
            {
                // With more than one row selected only the selection is checked; with one or no
                // row selected every loaded website is checked.
                List<WebsiteViewModel> targets = SelectedEntities.Count > 1
                    ? SelectedEntities.ToList()
                    : Entities.ToList();
                IReadOnlyCollection<Server> servers = await Client.ServerGet();

                DnsChecker checker = new();

                // Resolve the proxy servers themselves: when a website points to one of them,
                // the server's address is compared as well.
                Dictionary<string, IReadOnlyList<IPAddress>> serverAddresses = new(StringComparer.OrdinalIgnoreCase);
                // All servers are resolved in parallel. The dictionary is keyed by server name,
                // but it holds the addresses resolved from each server's hostname.
                await Task.WhenAll(servers.Select(async server =>
                {
                    IReadOnlyList<IPAddress> addresses = await checker.ResolveServerAsync(server.Hostname, ct);
                    // The lambdas can finish concurrently, and Dictionary allows no concurrent
                    // writes.
                    lock (serverAddresses)
                    {
                        serverAddresses[server.Name] = addresses;
                    }
                }));

                // Only servers that serve websites are proxy servers a website can point to
                List<string> proxyServerNames = servers.Where(s => s.Services.HasFlag(ServerServices.Proxy))
                                                       .Select(s => s.Name).ToList();

                // A fresh label per run, so the answer never comes from a cache
                string probeLabel = DnsChecker.NewProbeLabel();

                // Only run the queries for the websites that are checkable;
                // the others show a grey "Skipped" value (which is also the reset)
                List<WebsiteViewModel> checkedTargets = [];
                // Every target is set to Skipped or Checking before any query starts, so the grid
                // shows which rows are pending.
                foreach (var vm in targets)
                {
                    string? skipReason = SkipReason(vm.Entity);
                    if (skipReason is not null)
                    {
                        vm.DnsV4 = DnsCheckResult.Skipped(AddressFamily.InterNetwork, skipReason);
                        vm.DnsV6 = DnsCheckResult.Skipped(AddressFamily.InterNetworkV6, skipReason);
                        vm.Dnssec = DnssecCheckResult.Skipped(skipReason);
                    }
                    else
                    {
                        vm.DnsV4 = DnsCheckResult.Checking(AddressFamily.InterNetwork);
                        vm.DnsV6 = DnsCheckResult.Checking(AddressFamily.InterNetworkV6);
                        vm.Dnssec = DnssecCheckResult.Checking();
                        checkedTargets.Add(vm);
                    }
                }

                using SemaphoreSlim semaphore = new(8);
                // At most 8 websites are checked at the same time. WaitAsync honours the token, so
                // cancelled waiters never run a query; they are cleared by the cancellation
                // handler too, and release no slot they never took.
                await Task.WhenAll(checkedTargets.Select(async vm =>
                {
                    bool entered = false;
                    try
                    {
                        // Waits for one of the 8 slots. For example, with 20 checkable websites, 8
                        // run and the other 12 wait, and each finished website frees a slot for
                        // the next.
                        await semaphore.WaitAsync(ct);
                        // Set only after the wait succeeds, so a waiter that is cancelled before
                        // getting a slot does not release one in finally.
                        entered = true;
                        IReadOnlyList<string> names =
                            DnsChecker.NamesToCheck(vm.Entity.Hostname, vm.Entity.Scope, probeLabel);

                        // The servers the website points to, or all proxy servers when it names none
                        IReadOnlyList<string> websiteServers = vm.Entity.Servers.Count > 0
                            ? vm.Entity.Servers
                            : proxyServerNames;
                        List<(string Server, IPAddress Address)> serverIps =
                            websiteServers.SelectMany(ServerAddresses).ToList();

                        // A name absent from the resolved dictionary adds no pairs. Otherwise each
                        // address becomes one (name, address) pair, so a server with two addresses
                        // adds two pairs.
                        List<(string Server, IPAddress Address)> ServerAddresses(string name)
                        {
                            if (!serverAddresses.TryGetValue(name, out var addresses)) return [];
                            return addresses.Select(ip => (name, ip)).ToList();
                        }

                        // The IPv4 and IPv6 checks run concurrently with the same names, scope,
                        // server addresses and token.
                        Task<DnsCheckResult> v4 = checker.CheckAsync(names, vm.Entity.Scope,
                                                                     AddressFamily.InterNetwork, serverIps, ct);
                        Task<DnsCheckResult> v6 = checker.CheckAsync(names, vm.Entity.Scope,
                                                                     AddressFamily.InterNetworkV6, serverIps, ct);
                        await Task.WhenAll(v4, v6);

                        // Validate the chain of trust
                        DnssecCheckResult dnssec = await checker.EvaluateDnssecAsync(vm.Entity.Hostname,
                            v4.Result.Lookups.Concat(v6.Result.Lookups).ToList(), ct);

                        // The result properties are bound to grid cells, so they are set through
                        // Caliburn's OnUIThread helper.
                        OnUIThread(() =>
                        {
                            vm.DnsV4 = v4.Result;
                            vm.DnsV6 = v6.Result;
                            vm.Dnssec = dnssec;
                        });
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation clears the row's results to null instead of leaving it on
                        // Checking. Rows that were skipped keep their Skipped values.
                        OnUIThread(() =>
                        {
                            vm.DnsV4 = null;
                            vm.DnsV6 = null;
                            vm.Dnssec = null;
                        });
                    }
                    catch (Exception exception)
                    {
                        // A failure is shown in the row itself, with the same message for all
                        // three results, and the other websites keep running.
                        OnUIThread(() =>
                        {
                            vm.DnsV4 = DnsCheckResult.Failed(AddressFamily.InterNetwork, exception.Message);
                            vm.DnsV6 = DnsCheckResult.Failed(AddressFamily.InterNetworkV6, exception.Message);
                            vm.Dnssec = DnssecCheckResult.Failed(exception.Message);
                        });
                    }
                    finally
                    {
                        // Frees the slot for the next waiting website, whether the check
                        // succeeded, failed or was cancelled.
                        if (entered) semaphore.Release();
                    }
                }));
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                App.ShowException("DNS check failed", exception);
            }
            finally
            {
                // Only the run still registered as current resets the shared state. A run
                // cancelled by a newer one must not clear the newer run's token source or the busy
                // flag.
                if (_dnsCts == cts)
                {
                    _dnsCts = null;
                    IsCheckingDns = false;
                }

                cts.Dispose();
            }
        }

        public bool CanCheckDns => !IsCheckingDns;

        /// <summary>
        /// The reason a website can not be checked, or null when it can be.
        /// </summary>
        private static string? SkipReason(Website entity)
        {
            // Checked in this order, so an offline website reports "website is offline" even if
            // its hostname is missing or is localhost.
            if (entity.Kind == WebsiteKind.Offline) return "website is offline";
            // Compared after DnsChecker.Normalize, so the hostname is matched in its normalized
            // form.
            if (string.Equals(DnsChecker.Normalize(entity.Hostname), "localhost", StringComparison.OrdinalIgnoreCase))
                return "localhost";
            if (string.IsNullOrWhiteSpace(entity.Hostname)) return "no hostname";
            return null;
        }

        AcmeLogsViewModel? _acmeLogs;
        public AcmeLogsViewModel? AcmeLogs
        {
            get => _acmeLogs;
            private set
            {
                if (Equals(value, _acmeLogs)) return;
                _acmeLogs = value;
                NotifyOfPropertyChange(nameof(AcmeLogs));
            }
        }

        bool _showAcmeLog;
        /// <summary>
        /// The log view model is created on the first show and kept afterwards; hiding it
        /// deactivates it without closing. Neither call is awaited.
        /// </summary>
        public bool ShowAcmeLog
        {
            get => _showAcmeLog;
            set
            {
                if (Equals(value, _showAcmeLog)) return;
                _showAcmeLog = value;
                NotifyOfPropertyChange(nameof(ShowAcmeLog));
                if (value)
                {
                    AcmeLogs ??= new AcmeLogsViewModel(Settings);
                    _ = AcmeLogs.ActivateAsync();
                }
                else
                {
                    _ = AcmeLogs?.DeactivateAsync(true);
                }
            }
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            if (close)
            {
                // Only a real close cancels the DNS run and ends the filter pipeline; a plain tab
                // switch deactivates without either, so a check keeps running in the background.
                _dnsCts?.Cancel();
                _filterSubscription.Dispose();
            }

            if (close && AcmeLogs != null)
            {
                // The log view model is closed together with this tab, using the same cancellation
                // token, before the base deactivation runs.
                await ((IDeactivate)AcmeLogs).DeactivateAsync(true, cancellationToken);
            }

            await base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
