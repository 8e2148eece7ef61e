/*
 * Holds substrings that are matched against the default http handler's ProgId, so that the caller
 * knows which browser executable to start.
 */
namespace AppUninstaller.Helper
{
    public static class BrowserKeys
    {
        public static readonly string Google = "ChromeHTML";
        public static readonly string Firefox = "FirefoxURL";
        public static readonly string Edge = "AppXq0fevzme2pys62n3e0fbqa7peapykr8v";
        public static readonly string IE = "IE.HTTP";
        public static readonly string Opera = "OperaStable";
    }
}
