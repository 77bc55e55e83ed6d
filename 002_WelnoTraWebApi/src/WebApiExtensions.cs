/*
 * Serializes any object to JSON with the caller's options and wraps the text as UTF-8
 * StringContent of type application/json, ready to send with HttpClient.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace WelnoTra.WebApi
{
	public static class WebApiExtensions
	{
		public static StringContent AsJsonStringContent<T>(this T entity, JsonSerializerOptions options)
		{
			return new StringContent(JsonSerializer.Serialize(entity, options), Encoding.UTF8, System.Net.Mime.MediaTypeNames.Application.Json);
		}
	}
}
