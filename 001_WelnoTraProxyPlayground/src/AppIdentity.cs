/*
 * Fixed publisher and application names used for the program's identity paths.
 */
namespace WelnoTra.ProxyPlayground;

public static class AppIdentity
{
	public static class Paths
	{
		public const string Publisher = "Quaviro";
		public const string Application = "WelnoTra Manager";
	}
}
