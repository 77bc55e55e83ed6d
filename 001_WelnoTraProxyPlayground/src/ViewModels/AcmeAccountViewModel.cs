/*
 * Wraps one account model so it can be edited in a Caliburn.Micro dialog. Ok closes the screen
 * with true and Cancel with false, and the caller reads that as the dialog result. Clone builds a
 * new view model around the model's own Clone, so a caller can edit a copy and drop it.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Caliburn.Micro;
using WelnoTra.ProxyPlayground.ViewModels;
using WelnoTra.WebApi.Models;

namespace WelnoTra.ProxyPlayground.ViewModels
{
    public class AcmeAccountViewModel : Screen
    {
        private WelnoTra.WebApi.Models.AcmeAccount _entity;


        /// <summary>
        /// The title is always the model's type name, and the setter discards any assigned value.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return nameof(WelnoTra.WebApi.Models.AcmeAccount);
            }
            set
            {

                
            }
        }

        public WelnoTra.WebApi.Models.AcmeAccount Entity
        {
            get { return _entity; }
            set
            {
                _entity = value;
                NotifyOfPropertyChange(nameof(Entity));
            }
        }

        public AcmeAccountViewModel(WelnoTra.WebApi.Models.AcmeAccount entity)
        {
            Entity = entity;
        }

        public AcmeAccountViewModel Clone()
        {
            return new AcmeAccountViewModel(Entity.Clone());
        }

        public async void Ok()
        {
            if (!CanOk)
            {
                return;
            }

            // The true passed here becomes the result that ShowDialogAsync returns to the caller.
            await TryCloseAsync(true);
        }

        public bool CanOk => true;

        public async void Cancel()
        {
            await TryCloseAsync(false);
        }
    }
}
