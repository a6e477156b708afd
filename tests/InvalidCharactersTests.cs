using AnalyzePxeProperties;
using Xunit;

namespace AnalyzePxeProperties.Tests;
public class InvalidCharactersTests
{
    [Theory]
    [InlineData("1.0<beta", true)]
    [InlineData("Fluke 5520A >", true)]
    [InlineData("Fluke 5520A Rev 1.2", false)]
    public void FlagsOnlyCharactersOfTheSetting(string text, bool expected) => Assert.Equal(expected, text.ContainsInvalidCharacters());
}
