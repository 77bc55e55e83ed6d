/*
 * Holds the API base URL and key; both stay null unless set.
 */
namespace WelnoTra.WebApi
{
    public class WelnoTraApiOptions
    {
        public string ApiBaseUrl { get; set; }
        public string ApiKey { get; set; }
    }
}
