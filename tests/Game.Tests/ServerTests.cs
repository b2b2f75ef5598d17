using System.Collections.Generic;
using UnityEngine;
using Xunit;

// PHPHandler's error path: a request to a server that does not answer ends handled, as failed.
public class ServerTests : GameTest
{
    [Fact]
    public void UnreachableServerEndsRequestAsFailedAndHandled()
    {
        _server.Stop();
        GameObject managers = new GameObject("Managers");
        managers.AddComponent<Log>();
        managers.AddComponent<GameEventManager>();
        managers.AddComponent<GameManager>().enabled = false; // its start-up flow is not under test
        managers.AddComponent<DataManager>()._skinsDataList = new List<SkinData>();
        PHPConnectManager php = managers.AddComponent<PHPConnectManager>();
        php.Initialize();
        php.Connect();
        Run(() => php.IsInited);
        Assert.False(php.IsConnected);

        string answer = null;
        PHPRequest request = php.SendRequest_LoadBadgeData(data => answer = data);
        Run(() => request.isHandled);
        Assert.Equal(string.Empty, answer);
    }
}
