// The text rules that names, ranks and timers rest on.
using Xunit;

public class TextRulesTests
{
	[Fact]
	public void BadWordsAreFoundAndCensoredWhateverTheirCase()
	{
		Assert.True(BadwordsFilter.ContainsBadWords("ShitHead"));
		Assert.False(BadwordsFilter.ContainsBadWords("Knight"));
		// Matching ignores case, and censoring lowercases the whole text and masks the word with
		// three asterisks whatever its length.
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
		// 0 gets no suffix, 11 and 112 take th for their teens, while 121 takes st.
		Assert.Equal(expected, NumberFormatter.AddOrdinal(n));
	}

	[Theory]
	[InlineData(3725, "01:02:05")]
	[InlineData(125, "00:02:05")]
	[InlineData(3605, "01:00:05")]
	[InlineData(0, "00:00:00")]
	public void DashedTimesShowHoursMinutesAndSeconds(int seconds, string expected)
	{
		// Each part is two digits: 3725 seconds is 1 hour, 2 minutes, 5 seconds.
		Assert.Equal(expected, TimeStringConverter.SecToString(seconds, TimeStringConverter.timeFormat.hourMinSec_Dashes));
	}
}
