using System.Collections.Generic;

namespace WelnoTra.ProxyPlayground.Tools
{
    public class HostnameComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            var x2 = ComparerHelpers.DomainNameReorder(x);
            var y2 = ComparerHelpers.DomainNameReorder(y);

            // Ordinal compare, so case matters and uppercase sorts before lowercase.
            return string.CompareOrdinal(x2, y2);
        }
    }
}
