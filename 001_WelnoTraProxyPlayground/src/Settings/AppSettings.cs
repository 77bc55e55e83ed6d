/*
 * Holds the playground's settings as observable properties. Each setter raises a change
 * notification through Caliburn.Micro's PropertyChangedBase, so bound views refresh. Code and
 * ApiKey are normalized, Code when it is written and ApiKey when it is read.
 */
using Caliburn.Micro;

namespace WelnoTra.ProxyPlayground.Settings;

public class AppSettings : PropertyChangedBase
{
    public const string DefaultApiBaseUrl = "https://proxy-api.example/";
    public const string DefaultCode = "default";

    private string _code = DefaultCode;

    public string Code
    {
        get { return _code; }
        // The value is stored trimmed and lowercased, so assigning " Prod " stores "prod".
        set { _code = value.Trim().ToLower(); NotifyOfPropertyChange(() => Code); }
    }

    private string _apiBaseUrl = DefaultApiBaseUrl;

    public string ApiBaseUrl
    {
        get { return _apiBaseUrl; }
        set { _apiBaseUrl = value; NotifyOfPropertyChange(() => ApiBaseUrl); }
    }

    private bool _enableExtendedApi;

    public bool EnableExtendedApi
    {
        get { return _enableExtendedApi; }
        set { _enableExtendedApi = value; NotifyOfPropertyChange(() => EnableExtendedApi); }
    }

    private string _apiKey;

    public string ApiKey
    {
        // Trimming happens on read, so the raw value is kept while readers get an unset key as an
        // empty string.
        get { return (_apiKey ?? "").Trim(); }
        set { _apiKey = value; NotifyOfPropertyChange(() => ApiKey); }
    }
}
