/*
 * Picks a text brush for a website for display in WPF. Sites that are not Website objects, or that
 * have no certificate list, get black. Otherwise one certificate is chosen, and its state and
 * remaining lifetime decide the colour. The binding is one-way, because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;

namespace WelnoTra.ProxyPlayground.Converters
{
    /// <summary>
    /// Colours a site by the one certificate that best represents it. Offline websites are
    /// always gray.
    /// </summary>
    public class CertificateToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not Website site)
            {
                return Brushes.Black;
            }

            if (site.Kind == WebsiteKind.Offline)
            {
                return Brushes.Gray;
            }

            if (site.Certificates == null)
            {
                return Brushes.Black;
            }

            // Sorting by ValidTill, latest first, means each FirstOrDefault below takes the
            // certificate of that state that runs longest.
            var certificates = (from c in site.Certificates
                            orderby c.ValidTill descending
                            select c).ToArray();

            // Active is preferred, then Requesting, then Expired. Certificates in other states are
            // ignored, and if none remain the result is black.
            var cert = certificates.FirstOrDefault(c => c.State == CertificateStates.Active) ??
                        certificates.FirstOrDefault(c => c.State == CertificateStates.Requesting) ??
                            certificates.FirstOrDefault(c => c.State == CertificateStates.Expired);

            if (cert == null) return Brushes.Black;

            switch (cert.State)
            {
                case CertificateStates.Active:
                    var now = DateTime.Now;
                    // The expiry date is checked before the state, so an Active certificate that
                    // is already past ValidTill shows red.
                    if (cert.ValidTill <= now)
                    {
                        return Brushes.Red;
                    }

                    // For a 90-day certificate, third is 30 days. With fewer than 14 days left it
                    // is OrangeRed, with fewer than 30 days left it is Orange, and otherwise it is
                    // DarkGreen.
                    var third = (cert.ValidTill - cert.ValidFrom) / 3;
                    if (cert.ValidTill < now.AddDays(14))
                    {
                        return Brushes.OrangeRed;
                    }
                    // Under 14 days is tested first, so that stronger warning wins whenever both
                    // conditions hold.
                    if ((cert.ValidTill - third) < now)
                    {
                        return Brushes.Orange;
                    }

                    return Brushes.DarkGreen;
                case CertificateStates.Requesting:
                    return Brushes.LightGreen;
                case CertificateStates.Expired:
                    return Brushes.Red;
                case CertificateStates.Unknown:
                default:
                    return Brushes.DarkRed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
