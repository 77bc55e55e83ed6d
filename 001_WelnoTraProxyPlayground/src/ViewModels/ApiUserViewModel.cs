/*
 * Dialog model that wraps one ApiUser for editing; the list screen edits clones of existing users,
 * so the original row is unchanged unless the dialog is accepted. GenerateApiKey stores a new
 * ShortGuid in ApiKey and raises the Entity change again so bindings show the new key.
 */
using Caliburn.Micro;
using WelnoTra.WebApi.Models;
using Lakerfield;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;

namespace WelnoTra.ProxyPlayground.ViewModels
{
    public class ApiUserViewModel : Screen
    {
        public override string DisplayName
        {
            get => typeof(ApiUser).Name;
            set { }
        }

        private ApiUser _entity;
        public ApiUser Entity
        {
            get => _entity;
            set { _entity = value; NotifyOfPropertyChange(nameof(Entity)); }
        }

        public ApiUserViewModel(ApiUser entity)
        {
            Entity = entity;
        }

        public ApiUserViewModel Clone()
        {
            return new ApiUserViewModel(Entity.Clone()); 
        }

        public void GenerateApiKey()
        {
            Entity.ApiKey = ShortGuid.NewGuid();
            Entity = Entity; // Propagate changes
        }

        public async void Ok()
        {
            if(!CanOk) return;
            // Closes with the result true, which ApiUsersViewModel.EditInWindow treats as
            // accepted; Cancel closes with false.
            await TryCloseAsync(true);
        }

        public bool CanOk => true;

        public async void Cancel()
        {
            await TryCloseAsync(false);
        }
    }
}
