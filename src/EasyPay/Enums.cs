/// <summary>
/// Application wide enumerations (global namespace: every service sees them).
/// </summary>
public class Enums
{
    public enum Result { Success, Error, True }
}
