/*
 * Runs one queue of server calls. Request, Connect and the pings all pass through Enqueue, which
 * gives each call a new connect id, records that id as active and starts the send coroutine if
 * none is running. The send loop posts the request at the head, waits up to REQUEST_TIMEOUT, then
 * dequeues it and hands the body to Handle, which runs the callback and releases the id. Each
 * coroutine carries a copy of _sendLoopID or _pingTimerID, so bumping those counters in Initialize
 * or DisconnectFromTimeout makes an older coroutine stop at its next check.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Talks to the game server's MultiCallHandler.php: each call is a form POST of class_name, method_name, connect_id and
/// its params, sent one at a time in the order requested. The answer's body goes to the request's callback (an empty
/// string when the call failed), and the request is then marked handled. A CallName is "<class_name>_<method_name>".
/// </summary>
public class PHPHandler : MonoBehaviour {

    /// <summary>
    /// Request splits each name at its first underscore, so UserService_PutAllUserData sends class
    /// UserService and method PutAllUserData.
    /// </summary>
    public enum CallName {
        AssetService_RequestAssetVersionCode,
        AssetService_RequestCSVVersionCode,
        BattleService_GetBattleLogDetails,
        BattleService_GetRevengeBattleLogs,
        BattleService_PurchaseShield,
        BattleService_RequestNewBattleLogEntryNew,
        BattleService_RevengeBattleLog,
        CastleLayoutService_PutXMLCastleLayout,
        CityService_PutCityData,
        LoginService_RequestLoginAuth,
        LoginService_RequestLoginNameAvailability,
        OpponentService_GetNextMatchingOppenentData,
        OpponentService_GetTopLikedCastles,
        OpponentService_GetTopRankedPlayersNew,
        OpponentService_IsNewRotation,
        OpponentService_LikeCastle,
        StaticService_LoadBadges,
        TimeService_RequestUTCNowTime,
        TransactionService_ValidateAndProcessTransaction,
        UserCharacterService_GetAllCharacterData,
        UserCharacterService_GetCharacterData,
        UserCharacterService_PutCharacterData,
        UserCharacterService_RequestNewCharacterCreation,
        UserItemService_GetUserOwnedItemData,
        UserItemService_PutUserOwnedItemData,
        UserRoomService_GetAllPlaceablesData,
        UserRoomService_GetAllRoomsData,
        UserRoomService_PurchaseBuilder,
        UserRoomService_PutPlaceableData,
        UserRoomService_PutRoomData,
        UserRoomService_RequestNewPlaceableCreation,
        UserRoomService_RequestNewRoomCreation,
        UserRoomService_RequestSellPlaceable,
        UserRoomService_RequestSellRoom,
        UserService_CastleModified,
        UserService_CollectRotationBadge,
        UserService_GetAllCityStarMasteryData,
        UserService_GetAllUserAchievementData,
        UserService_GetAllUserData,
        UserService_PutAllCityStarMasteryData,
        UserService_PutAllUserAchievementData,
        UserService_PutAllUserData,
        UserService_RequestNewUserCreation,
        UserService_ValidateAndGetAllUserData,
    }

    /// <summary>
    /// Callbacks run on the main thread inside the send coroutine, and Handle logs any exception
    /// they throw, so the queue carries on.
    /// </summary>
    public delegate void Callback(string pData);

    /// <summary>
    /// Listeners receive "Success", "Fail" for an empty answer, any other server text unchanged, or
    /// "Timeout" from DisconnectFromTimeout.
    /// </summary>
    public event Callback onConnectCallback;

    /// <summary>
    /// Counted in Time.realtimeSinceStartup seconds, so Time.timeScale does not stretch it.
    /// </summary>
    public const float REQUEST_TIMEOUT = 30f;
    /// <summary>
    /// Waited with WaitForSeconds, which does scale with Time.timeScale.
    /// </summary>
    public const float PING_INTERVAL = 60f;
    // Connect ids double as temporary ids of new rooms and placeables, so they start above any id the server gives.
    public const int FIRST_CONNECT_ID = 1000000000;
    public const string CONNECTION_SERVICE = "ConnectionService";

    private Queue<PHPRequest> _requestQueue = new Queue<PHPRequest>();
    /// <summary>
    /// Holds an id from Enqueue until Handle removes it, and IsConnectIDActive reads it.
    /// </summary>
    private List<int> _activeConnectIDs = new List<int>();
    /// <summary>
    /// Incremented before each use, so the first request gets FIRST_CONNECT_ID + 1.
    /// </summary>
    private int _lastConnectID = FIRST_CONNECT_ID;
    private bool _isSending = false;
    private int _sendLoopID = 0;
    private int _pingTimerID = 0;

    /// <summary>
    /// Queued requests are dropped here without their callbacks being run, so they stay unhandled,
    /// unlike in DisconnectFromTimeout.
    /// </summary>
    public void Initialize() {
        StopAllCoroutines();
        _requestQueue.Clear();
        _activeConnectIDs.Clear();
        _isSending = false;
        _sendLoopID++;
        _pingTimerID++;
    }

    public void Connect() {
        Enqueue(CONNECTION_SERVICE, "Connect", (data) => {
            if(onConnectCallback != null) { onConnectCallback(data == "Success" ? "Success" : (data == string.Empty ? "Fail" : data)); }
            if(data != "Success") { ShowReconnectWindow(); }
        });
    }

    public bool IsConnectIDActive(int pConnectId) {
        return _activeConnectIDs.Contains(pConnectId);
    }

    public PHPRequest Request(CallName pCall, Callback pCallback) {
        string[] names = pCall.ToString().Split(new char[] { '_' }, 2);
        return Enqueue(names[0], names[1], pCallback);
    }

    public void StartPingTimer() {
        // The pre-increment invalidates any earlier timer, so calling this twice leaves only the
        // newest timer pinging.
        StartCoroutine(__PingTimer(++_pingTimerID));
    }

    public void TestDisconnect() {
        DisconnectFromTimeout();
    }

    /// Stops the pings, ends every waiting request as failed, and tells the listeners the connection is lost.
    public void DisconnectFromTimeout() {
        StopAllCoroutines();
        _isSending = false;
        _sendLoopID++;
        _pingTimerID++;
        // The queue is copied and cleared before the callbacks run. This includes the request in
        // flight, which stays at the head until its answer is read. A callback that enqueues a new
        // request therefore starts a fresh send loop instead of being dropped with the rest.
        PHPRequest[] dropped = _requestQueue.ToArray();
        _requestQueue.Clear();
        foreach(PHPRequest request in dropped) { Handle(request, string.Empty); }
        if(onConnectCallback != null) { onConnectCallback("Timeout"); }
        ShowReconnectWindow();
    }

    // The connection is lost: the player retries from the reconnect window (MenuManager.BtnAction_RetryNetConnection).
    private void ShowReconnectWindow() {
        MenuManager menuManager = FindObjectOfType<MenuManager>();
        if(menuManager != null) { menuManager.DisplayReconnectWindow(); }
    }

    private PHPRequest Enqueue(string pClassName, string pMethodName, Callback pCallback) {
        PHPRequest request = new PHPRequest(++_lastConnectID, pClassName, pMethodName, pCallback);
        _activeConnectIDs.Add(request.action.connect_id);
        _requestQueue.Enqueue(request);
        if(!_isSending) {
            _isSending = true;
            // The pre-increment gives the new loop an id that no stopped loop holds.
            StartCoroutine(__SendQueue(++_sendLoopID));
        }
        return request;
    }

    private IEnumerator __SendQueue(int pLoopID) {
        // The params are added after Request returns: send from the next frame on.
        yield return null;
        while(pLoopID == _sendLoopID && _requestQueue.Count > 0) {
            PHPRequest request = _requestQueue.Peek();
            // The request stays at the head (Peek) while in flight, so a disconnect fails it along
            // with the rest.
            WWW www = new WWW(NetworkUpdateManager.CallHandlerURI, request.ToForm());
            float startTime = Time.realtimeSinceStartup;
            while(!www.isDone && Time.realtimeSinceStartup - startTime < REQUEST_TIMEOUT) {
                yield return null;
            }
            // Once the loop id has moved on, the request belongs to whoever bumped it, so the loop
            // leaves without handling the request a second time.
            if(pLoopID != _sendLoopID) { www.Dispose(); yield break; }
            // Both errors and timeouts give an empty body, and a server answer that is itself
            // empty is treated the same way.
            string body = (www.isDone && string.IsNullOrEmpty(www.error)) ? www.text : string.Empty;
            if(body == string.Empty) { Debug.LogWarning("PHPHandler: " + request.action.class_name + "_" + request.action.method_name + " failed: " + (www.isDone ? www.error : "timeout")); }
            www.Dispose();
            // The request is dequeued before its callback runs, so a request queued by that
            // callback lands behind the rest.
            _requestQueue.Dequeue();
            Handle(request, body);
        }
        // Only the current loop clears the flag, so a superseded loop cannot reset the flag of a
        // newer one.
        if(pLoopID == _sendLoopID) { _isSending = false; }
    }

    private void Handle(PHPRequest pRequest, string pBody) {
        // The exception is caught so the id is still released and isHandled is still set, which
        // lets callers polling isHandled move on.
        try {
            if(pRequest.callback != null) { pRequest.callback(pBody); }
        }
        catch(Exception ex) {
            Debug.LogError("PHPHandler: the answer to " + pRequest.action.class_name + "_" + pRequest.action.method_name + " could not be read: " + ex);
        }
        _activeConnectIDs.Remove(pRequest.action.connect_id);
        pRequest.isHandled = true;
    }

    private IEnumerator __PingTimer(int pTimerID) {
        while(pTimerID == _pingTimerID) {
            yield return new WaitForSeconds(PING_INTERVAL);
            // This checks again after the wait, since the timer may have been replaced during it.
            if(pTimerID != _pingTimerID) { yield break; }
            PHPRequest ping = Enqueue(CONNECTION_SERVICE, "Ping", (data) => {
                // The captured pTimerID means a ping answer that arrives after the timer was
                // restarted or stopped does not disconnect.
                if(data != "Success" && pTimerID == _pingTimerID) { DisconnectFromTimeout(); }
            });
            GameManager gameManager = FindObjectOfType(typeof(GameManager)) as GameManager;
            // The params are added after Enqueue, and the send loop builds the form only when it
            // reaches this request, which is never within this same frame.
            if(gameManager != null && gameManager.playerData != null) {
                ping.AddParam("player_id", gameManager.playerData.PlayerID);
                ping.AddParam("session_id", gameManager.playerData.SessionID);
            }
        }
    }
}
