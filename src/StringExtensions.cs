namespace AnalyzePxeProperties;
public static class StringExtensions
{
    /// <summary>
    /// True where the string holds any character of the InvalidCharacters setting.
    /// </summary>
    public static bool ContainsInvalidCharacters(this string value) => value.IndexOfAny(Properties.Settings.Default.InvalidCharacters.ToCharArray()) >= 0;
}
