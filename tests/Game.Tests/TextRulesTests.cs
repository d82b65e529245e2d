// The text rules that names, ranks and timers rest on.
using Xunit;

public class TextRulesTests
{
	[Fact]
	public void BadWordsAreFoundAndCensoredWhateverTheirCase()
	{
		Assert.True(BadwordsFilter.ContainsBadWords("ShitHead"));
		Assert.False(BadwordsFilter.ContainsBadWords("Knight"));
		Assert.Equal("big *** day", BadwordsFilter.CensorBadWords("Big FUCK Day"));
	}

	[Theory]
	[InlineData(0, "0")]
	[InlineData(1, "1st")]
	[InlineData(2, "2nd")]
	[InlineData(3, "3rd")]
	[InlineData(11, "11th")]
	[InlineData(112, "112th")]
	[InlineData(121, "121st")]
	public void OrdinalsTakeTheirEnglishSuffix(int n, string expected)
	{
		Assert.Equal(expected, NumberFormatter.AddOrdinal(n));
	}
}
