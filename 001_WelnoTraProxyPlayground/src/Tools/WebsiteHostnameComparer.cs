/*
 * Sorts website view models by hostname after DomainNameReorder, so sites under one domain sit
 * together, and swaps the arguments for descending order. The strings go through Comparer.Default,
 * which compares them with the current culture rather than ordinally as HostnameComparer does.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace WelnoTra.ProxyPlayground.Tools;

public class WebsiteHostnameComparer : IComparer<ViewModels.WebsiteViewModel>, IComparer
{
    public ListSortDirection SortDirection { get; set; }

    public WebsiteHostnameComparer(ListSortDirection sortDirection)
    {
        SortDirection = sortDirection;
    }

    public int Compare(ViewModels.WebsiteViewModel x, ViewModels.WebsiteViewModel y)
    {
        var xValue = ComparerHelpers.DomainNameReorder(x?.Entity.Hostname);
        var yValue = ComparerHelpers.DomainNameReorder(y?.Entity.Hostname);

        if (SortDirection == ListSortDirection.Descending)
        {
            return Comparer.Default.Compare(yValue, xValue);
        }

        return Comparer.Default.Compare(xValue, yValue);
    }

    /// <summary>
    /// An argument that is not a WebsiteViewModel becomes null, and its null hostname sorts before
    /// any string.
    /// </summary>
    public int Compare(object x, object y)
    {
        return Compare(x as ViewModels.WebsiteViewModel, y as ViewModels.WebsiteViewModel);
    }
}
