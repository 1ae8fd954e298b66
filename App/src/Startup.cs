/// <summary>
/// Calls RuntimeHost.Host.Initialize when Startup is first used.
/// </summary>
internal class Startup
{
    static Startup()
    {
        InitializeCore();
    }

    internal static void InitializeCore() => RuntimeHost.Host.Initialize();
}
