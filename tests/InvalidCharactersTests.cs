/*
 * Checks with xUnit that ContainsInvalidCharacters flags text by the InvalidCharacters setting.
 */
using Xunit;

namespace AnalyzePxeProperties.Tests;
public class InvalidCharactersTests
{
    /// <summary>
    /// The cases expect angle brackets to be flagged, but letters, digits, spaces and dots not.
    /// </summary>
    [Theory]
    [InlineData("1.0<beta", true)]
    [InlineData("Calibrator >", true)]
    [InlineData("Calibrator Rev 1.2", false)]
    public void FlagsOnlyCharactersOfTheSetting(string text, bool expected) => Assert.Equal(expected, text.ContainsInvalidCharacters());
}
