/// <summary>
/// Keeps the flag last passed to applyNeededStates in a static field.
/// </summary>
public static class ApplicationChrome
{
    public static bool fullscreen;

    public static void applyNeededStates(bool fullscreen)
    {
        ApplicationChrome.fullscreen = fullscreen;
    }
}
