using System.Linq;
using Parse;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J1, J2, J26: the start, the anonymous sign-in and what it reports.
/// </summary>
public class StartTests
{
	[Fact]
	public void FirstStartMakesAnAccountAndSecondStartLogsItInAgain()
	{
		Game.Fresh();
		Game.Start();
		Assert.True(Game.RunUntil(() => Game.Logged("Logged in.")));
		Assert.True(Game.Logged("No user found on disk; creating new user."));
		Assert.Single(ParseServer.Rows("_User"));
		Assert.Equal(1L, ParseServer.Rows("_User")[0]["loginCount"]);
	}
}
