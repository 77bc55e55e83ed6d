/*
 * Sorts website view models by the first entry of each site's Servers list, using the default
 * comparer and swapping the arguments for descending order.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace WelnoTra.ProxyPlayground.Tools;

public class WebsiteServersComparer : IComparer<ViewModels.WebsiteViewModel>, IComparer
{
    public ListSortDirection SortDirection { get; set; }

    public WebsiteServersComparer(ListSortDirection sortDirection)
    {
        SortDirection = sortDirection;
    }

    public int Compare(ViewModels.WebsiteViewModel x, ViewModels.WebsiteViewModel y)
    {
        // A null view model gives null, which Comparer.Default orders before any non-null value;
        // non-null entries must implement IComparable or the comparison throws.
        var xValue = x?.Entity.Servers.FirstOrDefault();
        var yValue = y?.Entity.Servers.FirstOrDefault();

        if (SortDirection == ListSortDirection.Descending)
        {
            return Comparer.Default.Compare(yValue, xValue);
        }

        return Comparer.Default.Compare(xValue, yValue);
    }

    public int Compare(object x, object y)
    {
        return Compare(x as ViewModels.WebsiteViewModel, y as ViewModels.WebsiteViewModel);
    }
}
