// Stand-in for Lakerfield's ShortGuid package, which no registry here serves: only the member the
// manager calls, written from its caller (ApiUserViewModel.GenerateApiKey).
using System;

namespace Lakerfield
{
    public static class ShortGuid
    {
        /// <summary>
        /// A new GUID as 22 characters of URL-safe base64 ('-' and '_' for '+' and '/', no padding).
        /// </summary>
        public static string NewGuid()
        {
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray())
                .Substring(0, 22)
                .Replace('+', '-')
                .Replace('/', '_');
        }
    }
}
