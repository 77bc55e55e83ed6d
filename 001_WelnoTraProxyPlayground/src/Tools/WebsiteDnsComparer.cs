/*
 * Sorts website view models by an integer rank from a function passed in by the caller, then
 * breaks ties by the reordered hostname.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace WelnoTra.ProxyPlayground.Tools;

public class WebsiteDnsComparer : IComparer<ViewModels.WebsiteViewModel>, IComparer
{
    private readonly Func<ViewModels.WebsiteViewModel, int> _rank;
    public ListSortDirection SortDirection { get; set; }

    public WebsiteDnsComparer(Func<ViewModels.WebsiteViewModel, int> rank, ListSortDirection sortDirection)
    {
        _rank = rank;
        SortDirection = sortDirection;
    }

    public int Compare(ViewModels.WebsiteViewModel x, ViewModels.WebsiteViewModel y)
    {
        // Null items get int.MaxValue without the rank function being called, so they go last when
        // ascending and first when descending.
        int xRank = x == null ? int.MaxValue : _rank(x);
        int yRank = y == null ? int.MaxValue : _rank(y);

        int result = SortDirection == ListSortDirection.Ascending
            ? xRank.CompareTo(yRank)
            : yRank.CompareTo(xRank);

        if (result != 0)
        {
            return result;
        }

        // Ties always fall back to an ascending comparison of reordered hostnames, whatever
        // SortDirection says, so sites of equal rank stay grouped by domain in both directions.
        return Comparer.Default.Compare(ComparerHelpers.DomainNameReorder(x?.Entity.Hostname),
            ComparerHelpers.DomainNameReorder(y?.Entity.Hostname));
    }

    public int Compare(object x, object y)
    {
        return Compare(x as ViewModels.WebsiteViewModel, y as ViewModels.WebsiteViewModel);
    }
}
