/*
 * Lists the servers known to the WelnoTra API for one proxy server and lets the user create, edit
 * and copy them in a modal dialog. Each change is sent with POST or PUT and the returned server is
 * added to the list. Refresh then reloads the whole list sorted by name. FormEnabled is off while
 * a request runs, and SelectedEntity drives the Can guards for Edit and Copy.
 */
using Caliburn.Micro;
using WelnoTra.ProxyPlayground.Settings;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;
using Server = WelnoTra.WebApi.Models.Server;
using System.Collections.ObjectModel;

namespace WelnoTra.ProxyPlayground.ViewModels;

public class ServersViewModel : BaseTabViewModel<ProxyServer>
{
    public override string DisplayName
    {
        get => "Servers on " + Settings.Omschrijving;
        set { }
    }

    public ProxyServer Settings => (ProxyServer)base.Settings;
    public WelnoTraApiClient Client { get; private set; }

    public ObservableCollection<ServerViewModel> Entities { get; private set; }

    private ServerViewModel _selectedEntity;
    public ServerViewModel SelectedEntity
    {
        get => _selectedEntity;
        set
        {
            if (Equals(value, _selectedEntity))
                return;
            _selectedEntity = value;
            NotifyOfPropertyChange();
            NotifyOfPropertyChange(() => CanEdit);
            NotifyOfPropertyChange(() => CanCopy);
        }
    }

    public ServersViewModel(ProxyServer settings) : base(settings)
    {
        Entities = [];
        Client = new WelnoTraApiClient(new WelnoTraApiOptions
        {
            ApiBaseUrl = settings.Url,
            ApiKey = settings.Username + settings.Password
        }, null);

        // Refresh is async void, so the constructor returns before the list is loaded.
        Refresh();
    }

    public async void Refresh()
    {
        FormEnabled = false;

        try
        {
            var entities = await Client.ServerGet();

            // The list is cleared only after the GET succeeds, so a failed refresh keeps the
            // previous rows.
            Entities.Clear();
            // Sorting ignores case, giving for example alpha, Beta, gamma.
            foreach (var entity in entities.OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase))
            {
                Entities.Add(new ServerViewModel(entity));
            }
        }
        catch (Exception ex)
        {
            App.ShowException(ExceptionTitle, ex);
        }
        finally
        {
            FormEnabled = true;
        }
    }

    private async Task<bool> EditInWindow(ServerViewModel entityVm)
    {
        var result = await IoC.Get<IWindowManager>().ShowDialogAsync(entityVm, null, null);
        // A dialog closed without a result gives null, which counts as cancelled.
        return result == true;
    }

    public async void New()
    {
        var entityVm = new ServerViewModel(new Server());

        if (await EditInWindow(entityVm) == false)
            return;

        FormEnabled = false;

        try
        {
            var result = await Client.ServerPost(entityVm.Entity);
            Entities.Add(new ServerViewModel(result));
        }
        catch (Exception ex)
        {
            App.ShowException("Create failed", ex);
        }

        // Reached both after success and after a shown error, since the catch does not rethrow.
        FormEnabled = true;

        Refresh();
    }

    public async void Edit(ServerViewModel entityVm = null)
    {
        // Called with a row's view model, or without arguments to act on the current selection.
        entityVm = entityVm ?? SelectedEntity;
        if (entityVm == null)
            return;

        // The dialog edits the clone, and the listed row is removed only after the PUT returns.
        var copy = entityVm.Clone();
        if (await EditInWindow(copy) == false)
            return;

        FormEnabled = false;

        try
        {
            var result = await Client.ServerPut(copy.Entity);
            // The updated server takes the old row's place; the Refresh below then clears and
            // reloads the whole list.
            Entities.Remove(entityVm);
            Entities.Add(new ServerViewModel(result));
        }
        catch (Exception ex)
        {
            App.ShowException("Update failed", ex);
        }

        FormEnabled = true;
        // Refresh runs even after a failed update, so the list shows the server's current state.
        Refresh();
    }

    /// <summary>
    /// Caliburn.Micro pairs this guard with the Edit action; SelectedEntity's setter re-raises it.
    /// </summary>
    public bool CanEdit => SelectedEntity != null;

    public async void Copy()
    {
        var selected = SelectedEntity;
        if (selected == null)
            return;

        var copy = selected.Clone();
        // The Id is blanked, so the POST sends the copy without the original's id.
        copy.Entity.Id = "";

        if (!await EditInWindow(copy))
            return;

        FormEnabled = false;

        try
        {
            var result = await Client.ServerPost(copy.Entity);
            Entities.Add(new ServerViewModel(result));
        }
        catch (Exception ex)
        {
            App.ShowException("Create failed", ex);
        }

        FormEnabled = true;
        Refresh();
    }

    public bool CanCopy => SelectedEntity != null;
}
