/*
 * Shows the accounts of one proxy server's web API as a tab, sorted by Code, and lets the user
 * create, edit or copy an account in a modal dialog. Each action edits a view model in the dialog
 * and stops if it is cancelled. On OK it disables the form, sends a POST or PUT, and patches the
 * local list with the server's reply. It then re-enables the form and calls Refresh, which reloads
 * the whole list from the server. CanEdit and CanCopy depend on SelectedEntity, whose setter
 * raises their change notifications.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq.Expressions;
using Caliburn.Micro;
using System.Collections.ObjectModel;
using System.Linq;
using WelnoTra.ProxyPlayground.ViewModels;
using WelnoTra.WebApi.Models;
using WelnoTra.WebApi;
using WelnoTra.ProxyPlayground.Settings;

namespace WelnoTra.ProxyPlayground.ViewModels
{
    public class AcmeAccountsViewModel : BaseTabViewModel<ProxyServer>
    {
        private AcmeAccountViewModel _selectedEntity;

        public override string DisplayName
        {
            get
            {
                // The tab title is built from the server settings' Omschrijving, and the setter
                // ignores assignments.
                return "Acme accounts on " + Settings.Omschrijving;
            }
            set
            {
                
            }
        }

        public ProxyServer Settings
        {
            get
            {
                return (ProxyServer)base.Settings;
            }
        }

        public WelnoTraApiClient Client { get; private set; }
        public ObservableCollection<AcmeAccountViewModel> Entities { get; private set; }

        public AcmeAccountViewModel SelectedEntity
        {
            get => _selectedEntity;
            set
            {
                // Assigning the same item again raises no notifications.
                if (Equals(value, _selectedEntity))
                {
                    return;
                }

                _selectedEntity = value;
                NotifyOfPropertyChange(nameof(SelectedEntity));
                // Caliburn.Micro ties Can-prefixed properties to button enablement, so these
                // derived guards must be re-announced whenever the selection changes.
                NotifyOfPropertyChange(() => CanEdit);
                NotifyOfPropertyChange(() => CanCopy);
            }
        }

        public AcmeAccountsViewModel(ProxyServer settings) : base(settings)
        {
            Entities = new ObservableCollection<AcmeAccountViewModel>();

            // The API key is the username and password joined with no separator, so "abc" and
            // "123" give "abc123".
            Client = new WelnoTraApiClient(new WelnoTraApiOptions {ApiBaseUrl = settings.Url, ApiKey = settings.Username + settings.Password });
            // Refresh is async void, so the constructor returns before the list is filled.
            Refresh();
        }

        public async void Refresh()
        {
            FormEnabled = false;

            try
            {
                var entities = await Client.AcmeAccountGet();
                // The list is cleared only after the fetch succeeds, so a failed fetch leaves the
                // old rows visible.
                Entities.Clear();
                // Ordinal, case-insensitive ordering puts "alpha" before "Beta".
                foreach (var entity in entities.OrderBy(e => e.Code, StringComparer.OrdinalIgnoreCase))
                {
                    Entities.Add(new AcmeAccountViewModel(entity));
                }
            }
            catch (Exception ex)
            {
                // The form is re-enabled in finally whether the load succeeds or fails.
                App.ShowException(ExceptionTitle, ex);
            }
            finally
            {
                FormEnabled = true;
            }
        }

        private async Task<bool> EditInWindow(AcmeAccountViewModel entityVm)
        {
            var show = await IoC.Get<IWindowManager>().ShowDialogAsync(entityVm);
            // ShowDialogAsync yields a nullable bool, so a null result counts as a cancel just
            // like false.
            return show == true;
        }

        public async void New()
        {
            var entity = new WelnoTra.WebApi.Models.AcmeAccount();
            var entityVm = new AcmeAccountViewModel(entity);
            if (!await EditInWindow(entityVm))
            {
                return;
            }

            FormEnabled = false;

            try
            {
                // The list gets the entity the server returns, not the one that was edited
                // locally.
                entity = await Client.AcmeAccountPost(entityVm.Entity);
                Entities.Add(new AcmeAccountViewModel(entity));
            }
            catch (Exception ex)
            {
                App.ShowException("Create failed", ex);
            }

            // The catch swallows errors, so this line always runs, and Refresh then replaces the
            // local addition with the server's list.
            FormEnabled = true;
            Refresh();
        }

        public async void Edit(AcmeAccountViewModel entityVm = null)
        {
            // A row passed in from the view takes precedence, and otherwise the current selection
            // is used.
            entityVm = entityVm ?? SelectedEntity;

            if (entityVm == null)
            {
                return;
            }

            // The dialog edits a clone, so a cancel leaves the listed row as it was.
            var copy = entityVm.Clone();

            if (!await EditInWindow(copy))
            {
                return;
            }

            FormEnabled = false;

            try
            {
                var entity = await Client.AcmeAccountPut(copy.Entity);
                // The updated account takes the old row's place, so a failed reload shows no
                // duplicate.
                Entities.Remove(entityVm);
                Entities.Add(new AcmeAccountViewModel(entity));
            }
            catch (Exception ex)
            {
                App.ShowException("Update failed", ex);
            }

            FormEnabled = true;
            Refresh();
        }

        public bool CanEdit => SelectedEntity != null;

        public async void Copy()
        {
            var entityVm = SelectedEntity;

            if (entityVm == null)
            {
                return;
            }

            var copy = entityVm.Clone();
            // Id, Default and AccountUrl are cleared so the POST does not carry over the source
            // account's identity, default flag or account URL.
            copy.Entity.Id = "";
            copy.Entity.Default = false;
            copy.Entity.AccountUrl = "";

            if (!await EditInWindow(copy))
            {
                return;
            }

            FormEnabled = false;

            try
            {
                var entity = await Client.AcmeAccountPost(copy.Entity);
                Entities.Add(new AcmeAccountViewModel(entity));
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
}
