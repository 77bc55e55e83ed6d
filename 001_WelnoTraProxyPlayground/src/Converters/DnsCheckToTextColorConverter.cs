/*
 * Maps DNS and DNSSEC check results to text brushes for WPF bindings. DNSSEC results have their
 * own colour scale, and any other DnsCheckResult is coloured by its status and address family.
 * Values of any other type get black. ConvertBack throws, so these bindings are one-way.
 */
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Windows.Data;
using System.Windows.Media;
using WelnoTra.ProxyPlayground.Tools.DnsCheck;

namespace WelnoTra.ProxyPlayground.Converters
{
    /// <summary>
    /// Converts a <see cref="DnsCheckResult"/> to a brush
    /// </summary>
    public class DnsCheckToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // DnssecCheckResult is tested first, so it uses the DNSSEC colours and never reaches
            // the status switch below.
            if (value is DnssecCheckResult dnssec)
            {
                return ConvertDnssec(dnssec);
            }

            if (value is not DnsCheckResult checkResult)
            {
                return Brushes.Black;
            }

            // The address family changes the meaning of the None and Unknown statuses. An IPv6
            // result is judged more leniently than an IPv4 one.
            var ipv6 = checkResult.Family == AddressFamily.InterNetworkV6;

            switch (checkResult.Status)
            {
                case DnsCheckStatus.Ok:
                    return Brushes.DarkGreen;
                case DnsCheckStatus.Partial:
                    return Brushes.Orange;
                case DnsCheckStatus.Mismatch:
                case DnsCheckStatus.NoDomain:
                    return Brushes.Red;
                case DnsCheckStatus.None:
                    // When no address is found, IPv6 shows a neutral gray, while for IPv4 this
                    // counts as a failure and shows red.
                    return ipv6 ? Brushes.Gray : Brushes.Red;
                case DnsCheckStatus.Unknown:
                    // An unknown IPv6 result is only a warning (orange), while for IPv4 it is dark
                    // red.
                    return ipv6 ? Brushes.Orange : Brushes.DarkRed;
                case DnsCheckStatus.Error:
                    return Brushes.DarkRed;
                case DnsCheckStatus.Checking:
                case DnsCheckStatus.Skipped:
                    return Brushes.Gray;
                case DnsCheckStatus.NotChecked:
                default:
                    return Brushes.Black;
            }
        }

        /// <summary>
        /// Signed is green and Broken is red. Unsigned is gray like Checking and Skipped, so an
        /// unsigned zone is shown as neutral rather than as an error.
        /// </summary>
        private static Brush ConvertDnssec(DnssecCheckResult result) => result.Status switch
        {
            DnssecStatus.Signed => Brushes.DarkGreen,
            DnssecStatus.Broken => Brushes.Red,
            DnssecStatus.NotValidated => Brushes.Orange,
            DnssecStatus.Unknown => Brushes.DarkRed,
            DnssecStatus.Checking or DnssecStatus.Unsigned or DnssecStatus.Skipped => Brushes.Gray,
            _ => Brushes.Black
        };

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
