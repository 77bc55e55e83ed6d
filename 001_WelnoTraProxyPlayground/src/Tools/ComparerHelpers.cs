using System;
using System.Linq;

namespace WelnoTra.ProxyPlayground.Tools;

public static class ComparerHelpers
{
    /// <summary>
    /// Reorder the subdomains that equally matched domains will be next to each other in an hostname sorted listing.
    /// </summary>
    public static string DomainNameReorder(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return input;
        }

        var parts = input.Split('.');

        // Top two labels first, then the remaining labels right to left: "a.b.example.org" gives
        // "example.org.b.a"; single labels stay as they are.
        switch (parts.Length)
        {
            case 1:
                return input;
            case 2:
                return parts[^2] + "." + parts[^1];
            default:
                return parts[^2] + "." + parts[^1] + "." + String.Join(".", parts.SkipLast(2).Reverse());
        }
    }
}
