// Stand-in for the platform's build information.
namespace welvitec.ECOPlatform
{
    public static class Build
    {
        public static readonly string SetupVersion = typeof(Build).Assembly.GetName().Version.ToString();
    }
}
