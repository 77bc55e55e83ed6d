/*
 * Tab that lists the API users of the configured server and creates, edits, copies and deletes
 * them through a modal ApiUserViewModel dialog. Each change follows the same path: edit in the
 * dialog, disable the form, call the client, patch the local list, re-enable the form, then
 * Refresh. Refresh reloads the whole list from the server, sorted by hostname. Refresh and the
 * action methods are async void, so errors reach the user only through App.ShowException. The
 * CanEdit, CanCopy and CanDelete guards follow SelectedEntity, whose setter raises their change
 * notifications.
 */
using Caliburn.Micro;
using WelnoTra.ProxyPlayground.Settings;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;
using Lakerfield;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;

namespace WelnoTra.ProxyPlayground.ViewModels
{
    public class ApiUsersViewModel : BaseTabViewModel<ProxyServer>
    {
        public override string DisplayName
        {
            get => $"Users on {Settings.Omschrijving}";
            set { }
        }
        public new ProxyServer Settings => (ProxyServer)base.Settings;

        public WelnoTraApiClient Client { get; private set; }

        /// <summary>
        /// Holds one wrapper per user and is cleared and refilled on every successful Refresh.
        /// </summary>
        public ObservableCollection<ApiUserViewModel> Entities { get; private set; }

        private ApiUserViewModel _selectedEntity;
        public ApiUserViewModel SelectedEntity
        {
            get => _selectedEntity;
            set
            {
                if (Equals(value, _selectedEntity)) return;
                _selectedEntity = value;
                NotifyOfPropertyChange(nameof(SelectedEntity));
                // Caliburn.Micro uses Can-prefixed properties as guards for the matching actions,
                // so these notifications enable or disable Edit, Copy and Delete.
                NotifyOfPropertyChange(nameof(CanEdit));
                NotifyOfPropertyChange(nameof(CanCopy));
                NotifyOfPropertyChange(nameof(CanDelete));
            }
        }

        public ApiUsersViewModel(ProxyServer settings) : base(settings)
        {
            Entities = new ObservableCollection<ApiUserViewModel>();
            Client = new WelnoTraApiClient(new WelnoTraApiOptions
            {
                ApiBaseUrl = settings.Url,
                ApiKey = settings.Username + settings.Password
            });
            // Loading starts without being awaited, so the list stays empty until the request
            // completes.
            Refresh();
        }

        public async void Refresh()
        {
            // The form stays disabled during the request; the finally block enables it again
            // whether or not the call fails.
            FormEnabled = false;
            try
            {
                var entities = await Client.ApiUserGet();
                // The list is cleared only after the request succeeds, so a failed load leaves the
                // old rows in place.
                Entities.Clear();
                foreach (var entity in entities.OrderBy(e => e.Hostname, new Tools.HostnameComparer()))
                    Entities.Add(new ApiUserViewModel(entity));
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

        private async Task<bool> EditInWindow(ApiUserViewModel entityVm)
        {
            // ShowDialogAsync returns a nullable bool; both false and null count as cancelled.
            if (await IoC.Get<IWindowManager>().ShowDialogAsync(entityVm) == true)
                return true;
            return false;
        }

        public async void New()
        {
            var entityVm = new ApiUserViewModel(new ApiUser());
            if (!await EditInWindow(entityVm))
                return;
            FormEnabled = false;
            try
            {
                // The entity returned by the server, not the edited one, is added to the list.
                var entity = await Client.ApiUserPost(entityVm.Entity);
                Entities.Add(new ApiUserViewModel(entity));
            }
            catch (Exception ex)
            {
                App.ShowException("Create failed", ex);
            }
            // This is outside a finally block but still runs, because the catch above handles
            // every exception.
            FormEnabled = true;
            Refresh();
        }

        public async void Edit(ApiUserViewModel entityVm = null)
        {
            // An explicit argument takes priority over the selection; with neither, nothing
            // happens.
            entityVm = entityVm ?? SelectedEntity;
            if (entityVm is null) return;
            // The dialog edits a copy made by Clone, so cancelling leaves the displayed row as it
            // was.
            var entityVmCopy = entityVm.Clone();
            if (!await EditInWindow(entityVmCopy))
                return;

            FormEnabled = false;
            try
            {
                var newEntity = await Client.ApiUserPut(entityVmCopy.Entity);
                // Takes the old row's place, and is replaced on the following Refresh, which
                // clears and reloads the list.
                Entities.Remove(entityVm);
                Entities.Add(new ApiUserViewModel(newEntity));
            }
            catch (Exception ex)
            {
                App.ShowException("Update failed", ex);
            }
            FormEnabled = true;
            Refresh();
        }

        public bool CanEdit => SelectedEntity is not null;

        public async void Copy()
        {
            var entityVm = SelectedEntity;
            if (entityVm is null) return;
            // The clone is sent with ApiUserPost, so accepting creates a new user rather than
            // updating the selected one.
            var entityVmCopy = entityVm.Clone();
            if (!await EditInWindow(entityVmCopy))
                return;

            FormEnabled = false;
            try
            {
                var newEntity = await Client.ApiUserPost(entityVmCopy.Entity);
                Entities.Add(new ApiUserViewModel(newEntity));
            }
            catch (Exception ex)
            {
                App.ShowException("Create failed", ex);
            }
            FormEnabled = true;
            Refresh();
        }

        public bool CanCopy => SelectedEntity is not null;

        public async void Delete()
        {
            var entityVm = SelectedEntity;
            if (entityVm is null) return;

            FormEnabled = false;
            try
            {
                // The row is removed locally only after the server call succeeds.
                await Client.ApiUserDelete(entityVm.Entity.Id);
                Entities.Remove(entityVm);
            }
            catch (Exception ex)
            {
                App.ShowException("Delete failed", ex);
            }

            FormEnabled = true;
            // Runs even when the delete failed, so the list matches the server again.
            Refresh();
        }

        public bool CanDelete => SelectedEntity is not null;

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
