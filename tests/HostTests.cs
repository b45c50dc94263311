using System.Linq;
using Sfs2X.Requests;
using Xunit;

/// <summary>The host's start: MainMenu built as the host builds it, connected, then logged in.</summary>
public class HostTests
{
    [Fact]
    public void LoginFillsTheMainMenu()
    {
        TestHost.Start();
        LoginRequest login = TestHost.Sent.OfType<LoginRequest>().Single();
        Assert.Equal("guest", login.UserName);
        Assert.Equal("-", TestHost.Label("GUIMainMenu/lblCoins"));

        TestHost.Event("LOGIN", TestHost.LoginJson);

        Assert.Equal("5,000", TestHost.Label("GUIMainMenu/lblCoins"));
        Assert.Equal("Alice", TestHost.Label("GUIMainMenu/lblPlayerName"));
        Assert.Empty(UnityEngine.Engine.Errors);
    }
}
