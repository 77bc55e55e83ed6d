/*
 * Orders hostnames by an ordinal comparison of their DomainNameReorder forms, so names that share
 * their last two labels sort together.
 */
using System.Collections.Generic;

namespace WelnoTra.ProxyPlayground.Tools
{
    public class HostnameComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            var xValue = ComparerHelpers.DomainNameReorder(x);
            var yValue = ComparerHelpers.DomainNameReorder(y);

            return string.CompareOrdinal(xValue, yValue);
        }
    }
}
