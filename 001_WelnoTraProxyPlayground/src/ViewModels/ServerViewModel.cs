/*
 * Edits a Server entity in a Caliburn.Micro screen, showing its Services flags as separate
 * booleans for binding. The screen closes with true on Ok and false on Cancel. Setting Entity also
 * raises change notices for both flag properties, so bound controls refresh.
 */
using Caliburn.Micro;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;

namespace WelnoTra.ProxyPlayground.ViewModels;

public class ServerViewModel : Screen
{
  private Server _entity;

  #region Properties
  public override string DisplayName
  {
    get { return typeof(Server).Name; }
    // Values are discarded, so the title is always the Server type name.
    set { /* ignore */ }
  }

  public Server Entity
  {
    get { return _entity; }
    set
    {
      _entity = value;
      NotifyOfPropertyChange(nameof(Entity));
      NotifyOfPropertyChange(() => ServiceProxy);
      NotifyOfPropertyChange(() => ServiceLetsEncrypt);
    }
  }
  public ServerViewModel(Server entity)
  {
    Entity = entity;
  }

  public bool ServiceProxy
  {
    get { return Entity.Services.HasFlag(ServerServices.Proxy); }
    set
    {
      // Sets or clears only the Proxy bit and keeps the other flags; with LetsEncrypt set, turning
      // Proxy on gives Proxy|LetsEncrypt.
      Entity.Services = value ? Entity.Services | ServerServices.Proxy : Entity.Services & ~ServerServices.Proxy;
      NotifyOfPropertyChange(nameof(ServiceProxy));
    }
  }

  public bool ServiceLetsEncrypt
  {
    get { return Entity.Services.HasFlag(ServerServices.LetsEncrypt); }
    set
    {
      Entity.Services = value ? Entity.Services | ServerServices.LetsEncrypt : Entity.Services & ~ServerServices.LetsEncrypt;
      NotifyOfPropertyChange(nameof(ServiceLetsEncrypt));
    }
  }
  #endregion
  public ServerViewModel Clone()
  {
    return new ServerViewModel(Entity.Clone());
  }
  #region Commands
  public async void Ok()
  {
    if (!CanOk) return;
    await TryCloseAsync(true);
  }
  public bool CanOk => true;

  public async void Cancel()
  {
    await TryCloseAsync(false);
  }
  #endregion
}
