/*
 * Sorts website view models by one certificate expiry date per site, chosen by state, in the
 * direction held in SortDirection. A local function reduces each site to a single date. The two
 * dates are then compared with the default comparer, with the arguments swapped for descending
 * order. The non-generic overload lets sorting code that takes a plain IComparer use the same
 * logic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WelnoTra.ProxyPlayground.ViewModels;
using WelnoTra.WebApi.Models;

namespace WelnoTra.ProxyPlayground.Tools;

public class WebsiteCertificateExpireDateComparer : IComparer<ViewModels.WebsiteViewModel>, IComparer
{
    public ListSortDirection SortDirection { get; set; }

    public WebsiteCertificateExpireDateComparer(ListSortDirection sortDirection)
    {
        SortDirection = sortDirection;
    }

    public int Compare(ViewModels.WebsiteViewModel x, ViewModels.WebsiteViewModel y)
    {
        DateTime GetExpireDate(Website entity)
        {
            // A missing view model, entity or certificate list gives DateTime.MinValue, so such
            // sites sort first when ascending and last when descending.
            if (entity?.Certificates == null)
            {
                return DateTime.MinValue;
            }

            // Newest first so each state's latest expiry is chosen, active before requesting before
            // expired.
            var certificates = entity.Certificates.OrderByDescending(c => c.ValidTill).ToArray();
            
            var activeCertificate = certificates.FirstOrDefault(c => c.State == WebApi.CertificateStates.Active);
            if (activeCertificate != null)
            {
                return activeCertificate.ValidTill;
            }
            var requestingCertificate = certificates.FirstOrDefault(c => c.State == WebApi.CertificateStates.Requesting);
            if (requestingCertificate != null)
            {
                return requestingCertificate.ValidTill;
            }
            var expiredCertificate = certificates.FirstOrDefault(c => c.State == WebApi.CertificateStates.Expired);
            if (expiredCertificate != null)
            {
                return expiredCertificate.ValidTill;
            }

            // Reached when no certificate is active, requesting or expired, so the site sorts the
            // same as one with no certificates at all.
            return DateTime.MinValue;
        }
        
        var xValue = GetExpireDate(x?.Entity);
        var yValue = GetExpireDate(y?.Entity);

        if (SortDirection == ListSortDirection.Descending)
        {
            return Comparer.Default.Compare(yValue, xValue);
        }

        return Comparer.Default.Compare(xValue, yValue);
    }

    /// <summary>
    /// An argument that is not a WebsiteViewModel becomes null and so compares as a site without
    /// certificates.
    /// </summary>
    public int Compare(object x, object y)
    {
        return Compare(x as ViewModels.WebsiteViewModel, y as ViewModels.WebsiteViewModel);
    }
}
