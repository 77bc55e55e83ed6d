/*
 * Wraps an EtradeBase settings object as a tab whose title and error heading both come from its
 * Omschrijving.
 */
using WelnoTra.ProxyPlayground.Settings;

namespace WelnoTra.ProxyPlayground.ViewModels
{
  public class BaseTabViewModel<T>(EtradeBase<T> settings) : TabBaseViewModel
                where T : EtradeBase<T>
  {
    public EtradeBase<T> Settings { get; set; } = settings;

    public string ExceptionTitle => $"Fout in [{Settings.Omschrijving}] connectie";

    public override string DisplayName
    {
      get => Settings.Omschrijving;
      // The getter ignores this stored value.
      set => base.DisplayName = value;
    }
  }
}
