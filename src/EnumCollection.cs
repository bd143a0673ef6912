/// <summary>
/// The kinds of settings a settings dialog can list.
/// </summary>
public static class EnumCollection
{
    public enum SettingsType
    {
        SOUND,
        CONTROL,
        CONTROLLER_MAPPING,
        GRAPHICS,
        CREDITS
    }
}
