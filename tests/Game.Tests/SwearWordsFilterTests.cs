using Xunit;

// The name filter the username and chat windows rest on: a listed word, whatever its case, is flagged and starred out.
public class SwearWordsFilterTests
{
	[Fact]
	public void SwearWordFilterFlagsAndMasksListedWordsInANameWhateverTheirCase()
	{
		// The shipped word list (the server delivers the same file): a listed word without a replacement is starred out.
		string name = "xxSwearWordxx";
		Assert.True(SwearWordsFilter.CheckForSwearWords(ref name));
		Assert.Equal("xx*********xx", name);

		string shouted = "SWEARWORD";
		Assert.True(SwearWordsFilter.CheckForSwearWords(ref shouted));

		string clean = "SirLancelot";
		Assert.False(SwearWordsFilter.CheckForSwearWords(ref clean));
		Assert.Equal("SirLancelot", clean);
	}
}
