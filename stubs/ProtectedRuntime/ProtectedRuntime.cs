// Stand-in for the protected build's string tables and start-up calls, which are not part of this
// source. Every lookup returns null (the table is not decoded here) and every start-up call does nothing.
namespace ResourceStrings
{
    public static class StringResolver
    {
        public static string GetString(int id) => null;
        public static void Initialize() { }
        public static void Prepare() { }
    }
}

namespace Bootstrap
{
    public static class Bootstrapper
    {
        public static void Run() { }
    }
}

namespace Messages
{
    public static class Bootstrapper
    {
        public static string GetString(int id) => null;
    }
}

namespace Localizer
{
    public static class Runtime2
    {
        public static string GetString(int id) => null;
        public static void Initialize() { }
        public static void Prepare() { }
    }
}

namespace HandlerRegistry
{
    public static class StartupRunner
    {
        public static void Run() { }
    }
}

namespace ConfigurationHost
{
    public static class Installer
    {
        public static void Install() { }
    }
}

namespace RuntimeHost
{
    public static class Host
    {
        public static string GetString(int id) => null;
        public static void Initialize() { }
        public static void Prepare() { }
    }
}

public sealed class DependencyWarmer
{
    public static readonly DependencyWarmer Instance = new DependencyWarmer();
    public void WarmUp() { }
}

public sealed class ShutdownHelper
{
    public static readonly ShutdownHelper Instance = new ShutdownHelper();
    public void Flush() { }
}
