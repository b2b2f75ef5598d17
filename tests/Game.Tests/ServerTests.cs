using Xunit;

// PHPHandler's error path in the started game: a request to a server that does not answer ends handled, as failed,
// leaving the player's data as it was (the game's waits on requests go on); the next request, the server back, is answered.
public class ServerTests : GameTest
{
    [Fact]
    public void UnansweredRequestEndsHandledAsFailed_TheQueueGoesOnWhenTheServerIsBack()
    {
        PlayerData player = StartGame("Alice").playerData;
        int gold = player.SoftCash;
        int port = new System.Uri(_server.Url).Port;
        _server.Stop();
        player.SoftCash = gold + 1;
        PHPRequest request = PHPConnectManager.Instance.SendRequest_GetAllUserData(player.PlayerID);
        Run(() => request.isHandled);
        Assert.Equal(gold + 1, player.SoftCash);

        _server.Start(port);
        request = PHPConnectManager.Instance.SendRequest_GetAllUserData(player.PlayerID);
        Run(() => request.isHandled);
        Assert.Equal(gold, player.SoftCash);
    }
}
