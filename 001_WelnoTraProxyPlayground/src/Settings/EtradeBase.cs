/*
 * Shared base for settings entries. It provides the Enabled, Groep, Omschrijving and Comments
 * properties. Every setter raises a change notification, even when the value does not change. The
 * self-referencing type parameter lets Clone return the derived type.
 */
using Caliburn.Micro;

namespace WelnoTra.ProxyPlayground.Settings
{
    public abstract class EtradeBase<T> : PropertyChangedBase
        where T : EtradeBase<T>
    {
        private bool _enabled;
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                NotifyOfPropertyChange("Enabled");
            }
        }

        private string _groep;
        public string Groep
        {
            get { return _groep; }
            set
            {
                _groep = value;
                NotifyOfPropertyChange("Groep");
            }
        }

        private string _omschrijving;
        public string Omschrijving
        {
            get { return _omschrijving; }
            set
            {
                _omschrijving = value;
                NotifyOfPropertyChange("Omschrijving");
            }
        }

        private string _comments;
        public string Comments
        {
            get { return _comments; }
            set
            {
                _comments = value;
                NotifyOfPropertyChange("Comments");
            }
        }

        /// <summary>
        /// Each derived type decides how deep the copy is.
        /// </summary>
        public abstract T Clone();

        /// <summary>
        /// The base rule only requires a description that is not blank. Derived types add their own
        /// required fields.
        /// </summary>
        public virtual bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Omschrijving);
        }
    }
}
