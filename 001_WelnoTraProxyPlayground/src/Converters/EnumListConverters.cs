/*
 * Each class closes the generic EnumListConverter over one enum type. That gives a type with no
 * generic parameters, which XAML resources can create by name.
 */
using WelnoTra.ProxyPlayground.Converters;
using WelnoTra.WebApi;

namespace WelnoTra.ProxyPlayground.Converters
{
    public class EnumListDestinationProtocol : EnumListConverter<DestinationProtocol>
    { }
    public class EnumListWebsiteKind : EnumListConverter<WebsiteKind>
    { }
    public class EnumListAcmeAccountTypes : EnumListConverter<AcmeAccountTypes>
    { }
    public class EnumListCertificateScope : EnumListConverter<CertificateScope>
    { }
    public class EnumListFilterKind : EnumListConverter<FilterKind>
    { }
    public class EnumListApiUserRights : EnumListConverter<ApiUserRights>
    { }
}
