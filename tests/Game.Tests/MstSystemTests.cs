using DataBase;
using Xunit;

public class MstSystemTests
{
	// The app is "version 1.0.1" (Define.version_str): a newer server version stops it (0),
	// its own or an older one lets it go on (1, -1). Parts compare as numbers.
	[Fact]
	public void NewerServerVersionStopsTheAppAndItsOwnOrAnOlderLetsItGoOn()
	{
		Assert.Equal("version 1.0.1", Define.version_str);
		Assert.Equal(0, new MstSystem { version = "1.0.10" }.CheckAppVersion());
		Assert.Equal(1, new MstSystem { version = "1.0.1" }.CheckAppVersion());
		Assert.Equal(1, new MstSystem { version = "1.0.1.0" }.CheckAppVersion());
		Assert.Equal(-1, new MstSystem { version = "1.0.0" }.CheckAppVersion());
	}
}
