/*
 * Base screen for tabs with a FormEnabled flag that starts true and notifies bound views each time
 * it is set.
 */
using Caliburn.Micro;

namespace WelnoTra.ProxyPlayground.ViewModels
{
  public class TabBaseViewModel : Screen
  {
    private bool _formEnabled = true;

    public bool FormEnabled
    {
      get => _formEnabled;
      set
      {
        _formEnabled = value;
        NotifyOfPropertyChange(() => FormEnabled);
      }
    }
  }
}
