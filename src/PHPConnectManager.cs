#region using

using UnityEngine;
using System.Collections.Generic;
using System;
#endregion

public class PHPConnectManager : MonoBehaviour {

    #region Public Variables (Events)

    public PHPHandler php;
    public bool errorReadingStream = false;
    public bool _isInited = false;
    public bool _isConnecting = false;
    public bool _isConnected = false;

    public PHPHandler.Callback onUTCNowReceive;

    public Action<Dictionary<string, float>> onCSVVersionCodeReceive;
    public Action<Dictionary<string, Dictionary<string, float>>> onAssetVersionCodeReceive;

    #endregion

    #region Public Delimiters

    public static string ARRAY_DELIMITER = ";";
    public static string ARRAY_VALUE_DELIMITER = ":";
    public static string ARRAY_QUANTITY_DELIMITER = "-";
    public static string MYSQL_RESULT_DELIMITER = "~";
    public static string MYSQL_HEADER_DELIMITER = "*~*";
    public static int INT_MAX = 2147483647; // 32 bit constraint
    public static string[] DELIMITERS = new string[] { ARRAY_DELIMITER, ARRAY_VALUE_DELIMITER, ARRAY_QUANTITY_DELIMITER, MYSQL_RESULT_DELIMITER, MYSQL_HEADER_DELIMITER };

    #endregion

    #region Private Variables

    /// Singleton //////////////////////////////////////////////////////////
    private static PHPConnectManager _instance = null;

    public static PHPConnectManager Instance {
        get {
            if(_instance == null) {
                _instance = FindObjectOfType(typeof(PHPConnectManager)) as PHPConnectManager;

                // Tell the programmer there is a problem.
                if(_instance == null) {
                    Debug.Log("Could not locate a PHPConnectManager object. You must have exactly one PHPConnectManager in the scene.");
                }
            }

            return _instance;
        }
    }
    ////////////////////////////////////////////////////////////////////////

    public bool IsInited {
        get { return _isInited; }
    }

    public bool IsConnected {
        get { return _isConnected; }
    }

    private static Dictionary<string, int> sortOrderByCharName = new Dictionary<string, int>(0) {
        { "Velma", 0 },
        { "Tigerium", 1 },
        { "C87", 2 },
        { "Zari", 3 },
        { "Asteria", 4 },
    };

    private static readonly Comparison<PlayerData> ByPartyLeader = delegate (PlayerData p1, PlayerData p2) {
        string p1CharName = Singleton<DataManager>.Instance.GetPlayerCharacterData(p1.PlayerPartyMembersID[0]).internalName;
        string p2CharName = Singleton<DataManager>.Instance.GetPlayerCharacterData(p2.PlayerPartyMembersID[0]).internalName;

        int p1CharOrder = sortOrderByCharName[p1CharName];
        int p2CharOrder = sortOrderByCharName[p2CharName];

        return p1CharOrder - p2CharOrder;
    };

    #endregion

    #region Public Event Methods

    public void OnConnectEvent(string pDataString) {
        #if UNITY_IPHONE || UNITY_ANDROID
        Handheld.StopActivityIndicator();
        #endif

        if(pDataString == "Success") {
            _isConnected = true;
            if(Singleton<MenuManager>.Instance != null) { Singleton<MenuManager>.Instance.HideReconnectWindow(); }
            SendRequest_GetVersionCode();
            SendRequest_GetAssetVersionCode();
            SendRequest_GetUTCNow();
        }
        else {
            _isConnected = false;
        }
        _isConnecting = false;
        _isInited = true;
    }

    #endregion

    #region Public Methods

    public void Initialize() {
        _instance = this;
        DontDestroyOnLoad(gameObject);

        _isInited = false;
        if(php == null) { php = GetComponent<PHPHandler>() ?? gameObject.AddComponent<PHPHandler>(); }
        php.Initialize();
        php.onConnectCallback += OnConnectEvent;
    }

    public void Connect() {
        if(_isConnecting) { return; }

        _isConnected = false;
        php.Connect();
        _isConnecting = true;
    }

    public bool IsConnectIDActive(int pConnectId) {
        return php.IsConnectIDActive(pConnectId);
    }

    public bool IsRequestActive(PHPRequest pRequest) {
        return pRequest.isHandled ? false : true;
    }

    /// COMMANDS ////////////////////////////////////////////////////////////
    public bool CheckIncomingData(string pData) {
        if(pData.ToString() == string.Empty) {
            Log.Instance.Warning("Error trying to read incoming data from stream.");
            errorReadingStream = true;
            return false;
        }

        if(pData.Contains("max_user_connections")) {
            Log.Instance.Warning("Max user connections reached. Ignoring query. Sorry!");
            errorReadingStream = true;
            return false;
        }

        return true;
    }

    public void RefreshFromGenericPutRequest(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1;

        if(incomingArr[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find Data for User.", Log.EntryType.Warning);
            return;
        }

        if(incomingArr[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(incomingArr[0]);
            }
            catch(FormatException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        Log.Instance.Add("Refresh from Put-Data-Request.");
    }

    public void RefreshFromNewBattleLogEntry(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1;

        if(incomingArr[0].ToString() == "N/A") {
            Log.Instance.Add("Error Creating New Battle Log Entry.", Log.EntryType.Warning);
            return;
        }

        if(incomingArr[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(incomingArr[0]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            int incomingEntryID = int.Parse(incomingArr[1]);
            int incomingCityID = int.Parse(incomingArr[2]);

            BattleLogEntry battleLogEntry = Singleton<GameManager>.Instance.AllBattleLogs.Find((BattleLogEntry el) => { return el.entryID == incomingEntryID; });
            if(battleLogEntry == null) {
                battleLogEntry = new BattleLogEntry();
                battleLogEntry.entryID = incomingEntryID;
                battleLogEntry.cityID = incomingCityID;
                Singleton<GameManager>.Instance.AllBattleLogs.Add(battleLogEntry);
            }

            battleLogEntry.isRevengeBattle = (int.Parse(incomingArr[3]) == 1) ? true : false;
            battleLogEntry.isAvengeBattle = (int.Parse(incomingArr[4]) == 1) ? true : false;
            battleLogEntry.revengeBattleID = int.Parse(incomingArr[5]);
            battleLogEntry.avengeBattleID = int.Parse(incomingArr[6]);
            battleLogEntry.attackerID = int.Parse(incomingArr[7]);
            battleLogEntry.attackerName = incomingArr[8];
            battleLogEntry.defenderID = int.Parse(incomingArr[9]);
            battleLogEntry.defenderName = incomingArr[10];
            battleLogEntry.winnerID = int.Parse(incomingArr[11]);
            battleLogEntry.softCashWon = int.Parse(incomingArr[12]);
            battleLogEntry.woodWon = int.Parse(incomingArr[13]);
            battleLogEntry.ironWon = int.Parse(incomingArr[14]);
            battleLogEntry.elixirWon = int.Parse(incomingArr[15]);
            battleLogEntry.isCashSplit = (int.Parse(incomingArr[16]) == 1) ? true : false;
            battleLogEntry.rewardAvailable = (int.Parse(incomingArr[17]) == 1) ? true : false;
            battleLogEntry.canRevenge = (int.Parse(incomingArr[18]) == 1) ? true : false;
            battleLogEntry.canAvenge = (int.Parse(incomingArr[19]) == 1) ? true : false;
            battleLogEntry.timeStamp = incomingArr[20];
            battleLogEntry.attackingChars = GameManager.ExplodeArray(incomingArr[21], ARRAY_VALUE_DELIMITER);
            battleLogEntry.defendingChars = GameManager.ExplodeArray(incomingArr[22], ARRAY_VALUE_DELIMITER);
            string[] upgradeList = GameManager.ExplodeArrayAsString(incomingArr[23], ARRAY_VALUE_DELIMITER);
            battleLogEntry.attackingCharUpgrades = new int[upgradeList.Length][];
            for(int i = 0; i < battleLogEntry.attackingCharUpgrades.Length; i++) {
                battleLogEntry.attackingCharUpgrades[i] = GameManager.ExplodeArray(upgradeList[i], ARRAY_QUANTITY_DELIMITER);
            }
            upgradeList = GameManager.ExplodeArrayAsString(incomingArr[24], ARRAY_VALUE_DELIMITER);
            battleLogEntry.defendingCharUpgrades = new int[upgradeList.Length][];
            for(int i = 0; i < battleLogEntry.defendingCharUpgrades.Length; i++) {
                battleLogEntry.defendingCharUpgrades[i] = GameManager.ExplodeArray(upgradeList[i], ARRAY_QUANTITY_DELIMITER);
            }
            if(incomingArr.Length >= 26) {
                battleLogEntry.timeTaken = new TimeSpan(long.Parse(incomingArr[25]) * 1000);
            }
        }

        Log.Instance.Add("Refresh from New Battle Log Entry");
    }

    public void RefreshFromAcceptPVPBattleReward(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1;

        if(incomingArr[0].ToString() == "N/A") {
            Log.Instance.Add("Error Accepting PVP Battle Reward.", Log.EntryType.Warning);
            return;
        }

        if(incomingArr[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(incomingArr[0]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            int attackerPlayerID = int.Parse(incomingArr[1]);
            int incomingBattleID = int.Parse(incomingArr[2]);
            bool incomingReward = (int.Parse(incomingArr[3]) == 1) ? true : false;
            if(incomingReward) {
                BattleLogEntry battleLogEntry = Singleton<GameManager>.Instance.AllBattleLogs.Find((BattleLogEntry el) => { return el.entryID == incomingBattleID; });
                if(battleLogEntry != null) {
                    battleLogEntry.rewardAvailable = false;
                }
            }

            Log.Instance.Add("Refresh from Accept Battle Reward: " + incomingReward);
        }
    }

    public void RefreshFromNewUserCreation(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        PlayerData playerData = Singleton<GameManager>.Instance.playerData;
        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(incomingArr[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find User Data.", Log.EntryType.Warning);
            return;
        }

        if(incomingArr[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(incomingArr[0]);
                incomingPlayerID = int.Parse(incomingArr[1]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            playerData.PlayerID = incomingPlayerID;

            playerData.LastLoginUTC = GameManager.StringToDateTime(incomingArr[2], false);
            playerData.LastRevengeLoginUTC = playerData.LastLoginUTC;
            playerData.LastLoginBonusUTC = GameManager.StringToDateTime(incomingArr[3], false);
            playerData.LoginBonusRank = int.Parse(incomingArr[4]);
            playerData.PlayerLevel = int.Parse(incomingArr[5]);
            playerData.PlayerExp = int.Parse(incomingArr[6]);
            playerData.PlayerEnergy = int.Parse(incomingArr[7]);
            playerData.LastEnergyTickUTC = GameManager.StringToDateTime(incomingArr[8], false);
            playerData.SoftCash = int.Parse(incomingArr[9]);
            playerData.HardCash = int.Parse(incomingArr[10]);
            playerData.Wood = int.Parse(incomingArr[11]);
            playerData.Iron = int.Parse(incomingArr[12]);
            playerData.Elixir = int.Parse(incomingArr[13]);
            playerData.MPRanking = int.Parse(incomingArr[14]);
            playerData.ShieldEndTime = GameManager.StringToDateTime(incomingArr[15], false);
            playerData.TotalPVPBattleWins = int.Parse(incomingArr[16]);
            playerData.TotalPVPBattleLoses = int.Parse(incomingArr[17]);
            playerData.CastleHeartLevel = int.Parse(incomingArr[18]);
            playerData.IsCastleValidated = (int.Parse(incomingArr[19]) == 1) ? true : false;
            playerData.ValidationTime = GameManager.StringToTimeSpan(incomingArr[20]);
            playerData.PlayerPartyMembersID = GameManager.ExplodeArray(incomingArr[21], ARRAY_VALUE_DELIMITER);

            string[] upgradeList = GameManager.ExplodeArrayAsString(incomingArr[22], ARRAY_VALUE_DELIMITER);
            playerData.CurrentPartyMemberUpgrades = new int[upgradeList.Length][];

            for(int i = 0; i < playerData.CurrentPartyMemberUpgrades.Length; i++) {
                playerData.CurrentPartyMemberUpgrades[i] = GameManager.ExplodeArray(upgradeList[i], ARRAY_QUANTITY_DELIMITER);
            }

            if(incomingArr.Length >= 24) {
                playerData.UID = incomingArr[23];
            }
            if(incomingArr.Length >= 25) {
                playerData.CurrentRotationID = int.Parse(incomingArr[24]);
            }
            if(incomingArr.Length >= 26) {
                playerData.BuilderCount = int.Parse(incomingArr[25]);
            }
            if(incomingArr.Length >= 27) {
                playerData.CurrentRotationEndDate = GameManager.StringToDateTime(incomingArr[26], false);
            }
            if(incomingArr.Length >= 28) {
                playerData.dateCastleModified = GameManager.StringToDateTime(incomingArr[27], false);
            }

            Singleton<GameManager>.Instance.playerData.SavePlayerIDLocally(incomingPlayerID);
            Singleton<GameManager>.Instance.playerData.SetIsPlayerVerified();
            Log.Instance.Add("Refresh from new user creation.");
        }
    }

    public void RefreshFromNewPlaceableCreation(string pData) {
        Debug.Log(pData);
        if(!CheckIncomingData(pData)) {
            return;
        }

        PlayerData playerData = Singleton<GameManager>.Instance.playerData;
        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(incomingArr[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find Placeable Data.", Log.EntryType.Warning);
            return;
        }

        if(incomingArr[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(incomingArr[0]);
                incomingPlayerID = int.Parse(incomingArr[1]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            PlaceableData placeableData = new PlaceableData();
            placeableData.playerID = incomingPlayerID;

            placeableData.placeableID = int.Parse(incomingArr[2]);
            placeableData.objectType = (ActorType)int.Parse(incomingArr[3]);
            placeableData.objectID = int.Parse(incomingArr[4]);
            placeableData.playerRoomID = int.Parse(incomingArr[5]);
            placeableData.roomID = int.Parse(incomingArr[6]);
            placeableData.publishTileID = int.Parse(incomingArr[7]);
            placeableData.currentTileID = int.Parse(incomingArr[8]);
            placeableData.upgradeLvl = int.Parse(incomingArr[9]);
            placeableData.lastCollectTime = incomingArr[10];
            placeableData.rotIteration = (RotationIteration)int.Parse(incomingArr[11]);
            placeableData.lastUpgradeTime = incomingArr[12];
            placeableData.isValidated = (int.Parse(incomingArr[14]) == 1) ? true : false;
            placeableData.isDBDataLoaded = true;

            RoomLayout roomLayout = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetRoomLayout(placeableData.playerRoomID);

            PlaceableData oldPlaceableData = roomLayout.roomObjects.Find((PlaceableData el) => { return el.placeableID == incomingConnectID; });
            if(oldPlaceableData == null) {
                roomLayout.roomObjects.Add(placeableData);
            }
            else {
                oldPlaceableData.CopyValues(placeableData);
            }

            Log.Instance.Add("Refresh from new Placeable creation.");
        }
    }

    public void RefreshFromNewRoomCreation(string pData) {
        Debug.Log(pData);
        if(!CheckIncomingData(pData)) {
            return;
        }

        PlayerData playerData = Singleton<GameManager>.Instance.playerData;
        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(incomingArr[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find Placeable Data.", Log.EntryType.Warning);
            return;
        }

        if(incomingArr[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(incomingArr[0]);
                incomingPlayerID = int.Parse(incomingArr[1]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            RoomLayoutData roomData = new RoomLayoutData();
            roomData.playerID = incomingPlayerID;

            roomData.playerRoomID = int.Parse(incomingArr[2]);
            roomData.roomID = int.Parse(incomingArr[3]);
            roomData.skinData = Singleton<DataManager>.Instance.GetSkinData(int.Parse(incomingArr[4]));
            roomData.publishRoomTileID = int.Parse(incomingArr[5]);
            roomData.roomTileID = int.Parse(incomingArr[6]);
            roomData.isValidated = (int.Parse(incomingArr[7]) == 1) ? true : false;
            roomData.upgradeLevel = int.Parse(incomingArr[8]);
            roomData.rotIteration = (RotationIteration)int.Parse(incomingArr[9]);
            roomData.isDBDataLoaded = true;

            RoomLayout roomLayout = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetRoomLayout(incomingConnectID);
            if(roomLayout == null) {
                RoomLayout defaultRoomLayout = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetRoomLayout(roomData.playerRoomID);

                roomLayout = new RoomLayout();
                roomLayout.roomData = roomData;

                if(roomData.roomID == Singleton<DataManager>.Instance.GetRoomLayoutDataID(RoomType.CastleHeartRoom.ToString())) {
                    playerData.MyCastleLayout.heartRoomLayout = roomLayout;
                }
                else if(roomData.roomID == Singleton<DataManager>.Instance.GetRoomLayoutDataID(RoomType.Dock.ToString())) {
                    playerData.MyCastleLayout.dockRoomLayout = roomLayout;
                }
                else {
                    if(!playerData.MyCastleLayout.theOtherRooms.Contains(roomLayout))
                        playerData.MyCastleLayout.theOtherRooms.Add(roomLayout);
                }
            }
            else {
                roomData.roomName = roomLayout.roomData.roomName;
                roomLayout.roomData = roomData;

                DevCastleBuilder builder = FindObjectOfType<DevCastleBuilder>();

                if(builder != null) {
                    PlaceableRoom castleRoom = builder.TheOtherRooms.Find((PlaceableRoom el) => { return el.roomData.playerRoomID == incomingConnectID; });
                    if(castleRoom != null) {
                        castleRoom.roomData = roomData;
                        castleRoom.UpdateTileIDs();
                    }
                }
            }

            Log.Instance.Add("Refresh from new Room creation.");
        }
    }

    public void RefreshFromSellPlaceable(string pData) {
        Debug.Log(pData);
        if(!CheckIncomingData(pData)) {
            return;
        }

        PlayerData playerData = Singleton<GameManager>.Instance.playerData;
        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1, incomingPlayerID = -1, incomingPlaceableID = 0;

        if(incomingArr[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find Placeable Data.", Log.EntryType.Warning);
            return;
        }

        if(incomingArr[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(incomingArr[0]);
                incomingPlayerID = int.Parse(incomingArr[1]);
                incomingPlaceableID = int.Parse(incomingArr[2]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            Log.Instance.Add("Refresh from sell Placeable.");
        }
    }

    public void RefreshFromSellRoom(string pData) {
        Debug.Log(pData);
        if(!CheckIncomingData(pData)) {
            return;
        }

        PlayerData playerData = Singleton<GameManager>.Instance.playerData;
        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1, incomingPlayerID = -1, incomingRoomID = 0;

        if(incomingArr[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find Room Data.", Log.EntryType.Warning);
            return;
        }

        if(incomingArr[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(incomingArr[0]);
                incomingPlayerID = int.Parse(incomingArr[1]);
                incomingRoomID = int.Parse(incomingArr[2]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            Log.Instance.Add("Refresh from sell PlayerRoom #" + incomingRoomID);
        }
    }

    /// Render -----------------------------------------------------------------------------------
    public void RefreshFromLoginAuth(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        PlayerData playerData = Singleton<GameManager>.Instance.playerData;
        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1;

        if(incomingArr[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find User Data.", Log.EntryType.Warning);
            return;
        }

        if(incomingArr[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(incomingArr[0]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            int incomingPlayerID = -1;
            bool incomingStatus = false;

            incomingPlayerID = int.Parse(incomingArr[1]);
            if(Singleton<GameManager>.Instance.playerData.PlayerID == incomingPlayerID) {
                incomingStatus = bool.Parse(incomingArr[2]);
            }
            else {
                incomingStatus = false;
            }

            if(incomingStatus) {
                if(incomingArr.Length >= 4) {
                    Singleton<GameManager>.Instance.playerData.SessionID = incomingArr[3];
                }
                playerData.IsPlayerLoggedIn = true;

                LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_AUTHORIZED, null, true);

                Log.Instance.Add("Refresh from login: Login Successful");
            }
            else {
                Log.Instance.Add("Refresh from login: Login Fail.", Log.EntryType.Warning);
            }
            php.StartPingTimer();
        }
    }

    public void RefreshFromValidateTransaction(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());

        int incomingConnectID = int.Parse(incomingArr[0]);
        if(IsConnectIDActive(incomingConnectID)) {
            int incomingPlayerID = int.Parse(incomingArr[1]);
            string incomingProductID = incomingArr[2];
            string incomingAction = incomingArr[3];

            switch(incomingAction) {
                case "TransactionSuccessful":
                    Singleton<IAPManager>.Instance.IsSuccessful = true;
                    if(incomingArr.Length >= 5) {
                        Singleton<IAPManager>.Instance.IsSandbox = (int.Parse(incomingArr[4]) == 1);
                    }
                    break;

                case "TransactionDuplicate":
                case "TransactionError":
                case "TransactionSandboxDisabled":
                    Debug.LogError("There was a problem with the transaction. Error: " + incomingAction);
                    Singleton<IAPManager>.Instance.IsSuccessful = false;
                    break;
            }

            php.StartPingTimer();
        }
    }

    ///
    public void PutUTCNow(string pData) {
        if(!CheckIncomingData(pData)) {
            if(onUTCNowReceive != null) {
                onUTCNowReceive("Fail");
            }
            return;
        }

        String[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());

        if(incomingArr.Length > 1) {
            int incomingConnectID = int.Parse(incomingArr[0]);
            string incomingData = incomingArr[1];

            if(IsConnectIDActive(incomingConnectID)) {
                if(onUTCNowReceive != null) {
                    onUTCNowReceive(incomingData);
                }
            }
        }
    }

    public void PutVersionCode(string pData) {
        if(!CheckIncomingData(pData)) {
            if(onCSVVersionCodeReceive != null) {
                onCSVVersionCodeReceive(null);
            }
            return;
        }

        String[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());

        if(incomingArr.Length > 1) {
            int incomingConnectID = int.Parse(incomingArr[0]);
            string incomingData = incomingArr[1];

            if(IsConnectIDActive(incomingConnectID)) {
                if(Log.Instance != null) { Log.Instance.Add("Receive CSV Version Code: " + incomingData, Log.EntryType.ReceiveMsg); }

                #region MiniJSON Testing

                // Parse
                var dict = MiniJSON.Json.Deserialize(incomingData) as Dictionary<string, object>;
                var versionCodes = new Dictionary<string, float>(0);

                // Use
                foreach(var pair in dict) {
                    versionCodes.Add(pair.Key, float.Parse(pair.Value.ToString()));
                }

                if(onCSVVersionCodeReceive != null) {
                    onCSVVersionCodeReceive(versionCodes);
                }

                #endregion
            }
        }
    }

    public void PutAssetVersionCode(string pData) {
        Debug.Log("DATA: " + pData);
        if(!CheckIncomingData(pData)) {
            if(onAssetVersionCodeReceive != null) {
                onAssetVersionCodeReceive(null);
            }
            return;
        }

        String[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());

        if(incomingArr.Length > 1) {
            int incomingConnectID = int.Parse(incomingArr[0]);
            string incomingData = incomingArr[1];

            if(IsConnectIDActive(incomingConnectID)) {
                if(Log.Instance != null) { Log.Instance.Add("Receive Asset Version Code: " + incomingData, Log.EntryType.ReceiveMsg); }

                #region MiniJSON Testing

                // Parse
                var dict = MiniJSON.Json.Deserialize(incomingData) as Dictionary<string, object>;

                var versionCodes = new Dictionary<string, Dictionary<string, float>>(0);

                // Use
                foreach(var assetbundlePair in dict) {

                    var assetNameAndCodes = assetbundlePair.Value as Dictionary<string, object>;
                    var tempNameAndCodes = new Dictionary<string, float>(0);

                    foreach(var assetPair in assetNameAndCodes) {
                        tempNameAndCodes.Add(assetPair.Key, float.Parse(assetPair.Value.ToString()));
                    }
                    versionCodes.Add(assetbundlePair.Key, tempNameAndCodes);
                }

                if(onAssetVersionCodeReceive != null) {
                    onAssetVersionCodeReceive(versionCodes);
                }

                #endregion
            }
        }
    }

    public void PutAssetBundleVersionCode_Dependencies(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        String[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());

        if(incomingArr.Length > 1) {
            int incomingConnectID = int.Parse(incomingArr[0]);
            string incomingData = incomingArr[1];

            if(IsConnectIDActive(incomingConnectID)) {
                Log.Instance.Add("Receive Dependencies AssetBundle Version Code.", Log.EntryType.ReceiveMsg);
            }
        }
    }

    public void RefreshFromLoginNameCheck(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());

        if(incomingArr.Length > 1) {
            int incomingConnectID = int.Parse(incomingArr[0]);

            if(IsConnectIDActive(incomingConnectID)) {
                string incomingLoginName = incomingArr[1];
                bool incomingIsLoginValid = (int.Parse(incomingArr[2]) == 1) ? true : false;
                Log.Instance.Add("Login Name: " + incomingLoginName + " is valid: " + !incomingIsLoginValid, Log.EntryType.ReceiveMsg);
                Singleton<GameManager>.Instance.playerData.PlayerName = incomingLoginName;
                Singleton<GameManager>.Instance.IsUserNameValid = !incomingIsLoginValid;
            }
        }
    }

    public void RefreshFromRestoreAccount(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());

        if(incomingArr.Length > 1) {
            int incomingConnectID = int.Parse(incomingArr[0]);

            if(IsConnectIDActive(incomingConnectID)) {
                if(incomingArr[1] != "RecoverCheckFailed") {

                    PlayerData tempPlayerData = Singleton<GameManager>.Instance.playerData;

                    tempPlayerData.PlayerID = int.Parse(incomingArr[1]);
                    tempPlayerData.IsPlayerLoggedIn = (int.Parse(incomingArr[2]) == 1) ? true : false;
                    tempPlayerData.LastLoginUTC = GameManager.StringToDateTime(incomingArr[3], false);
                    tempPlayerData.LastRevengeLoginUTC = tempPlayerData.LastLoginUTC;
                    tempPlayerData.LastLoginBonusUTC = GameManager.StringToDateTime(incomingArr[4], false);
                    tempPlayerData.LoginBonusRank = int.Parse(incomingArr[5]);
                    tempPlayerData.PlayerLevel = int.Parse(incomingArr[6]);
                    tempPlayerData.PlayerExp = int.Parse(incomingArr[7]);
                    tempPlayerData.PlayerEnergy = int.Parse(incomingArr[8]);
                    tempPlayerData.LastEnergyTickUTC = GameManager.StringToDateTime(incomingArr[9], false);
                    tempPlayerData.SoftCash = int.Parse(incomingArr[10]);
                    tempPlayerData.HardCash = int.Parse(incomingArr[11]);
                    tempPlayerData.Wood = int.Parse(incomingArr[12]);
                    tempPlayerData.Iron = int.Parse(incomingArr[13]);
                    tempPlayerData.Elixir = int.Parse(incomingArr[14]);
                    tempPlayerData.MPRanking = int.Parse(incomingArr[15]);
                    tempPlayerData.ShieldEndTime = GameManager.StringToDateTime(incomingArr[16], false);
                    tempPlayerData.TotalPVPBattleWins = int.Parse(incomingArr[17]);
                    tempPlayerData.TotalPVPBattleLoses = int.Parse(incomingArr[18]);
                    tempPlayerData.CastleHeartLevel = int.Parse(incomingArr[19]);
                    tempPlayerData.IsCastleValidated = (int.Parse(incomingArr[20]) == 1) ? true : false;

                    string incomingValidationTime = incomingArr[21];
                    tempPlayerData.PlayerPartyMembersID = GameManager.ExplodeArray(incomingArr[22], ARRAY_VALUE_DELIMITER);

                    string[] upgradeList = GameManager.ExplodeArrayAsString(incomingArr[23], ARRAY_VALUE_DELIMITER);
                    tempPlayerData.CurrentPartyMemberUpgrades = new int[upgradeList.Length][];

                    if(incomingArr.Length >= 27) {
                        tempPlayerData.Likes = int.Parse(incomingArr[26]);
                    }
                    string newPlayerName = string.Empty;
                    if(incomingArr.Length >= 29) {
                        tempPlayerData.UID = incomingArr[27];
                        tempPlayerData.PlayerName = newPlayerName = incomingArr[28];
                    }
                    if(incomingArr.Length >= 30 && incomingArr[29].Length > 0) {
                        tempPlayerData.LocalyticsCustomerID = incomingArr[29];
                    }
                    if(incomingArr.Length >= 31) {
                        tempPlayerData.IsNewPVPRotation = (int.Parse(incomingArr[30]) == 1) ? true : false;
                    }
                    if(incomingArr.Length >= 32) {
                        tempPlayerData.BuilderCount = int.Parse(incomingArr[31]);
                    }
                    if(incomingArr.Length >= 33) {
                        tempPlayerData.CurrentRotationEndDate = GameManager.StringToDateTime(incomingArr[32], false);
                    }
                    if(incomingArr.Length >= 34) {
                        tempPlayerData.dateCastleModified = GameManager.StringToDateTime(incomingArr[33], false);
                    }

                    for(int i = 0; i < tempPlayerData.CurrentPartyMemberUpgrades.Length; i++) {
                        tempPlayerData.CurrentPartyMemberUpgrades[i] = GameManager.ExplodeArray(upgradeList[i], ARRAY_QUANTITY_DELIMITER);
                    }

                    if(incomingValidationTime != string.Empty && incomingValidationTime != "N/A") {
                        tempPlayerData.ValidationTime = GameManager.StringToTimeSpan(incomingValidationTime);
                    }
                    else {
                        tempPlayerData.ValidationTime = new TimeSpan(0, 0, 0);
                    }

                    if(tempPlayerData.PlayerPartyMembersID.Length < 3) {
                        int[] temp = new int[3];
                        for(int i = 0; i < temp.Length; i++) {
                            if(tempPlayerData.PlayerPartyMembersID.Length >= (i + 1))
                                temp[i] = tempPlayerData.PlayerPartyMembersID[i];
                        }
                        tempPlayerData.PlayerPartyMembersID = temp;
                    }

                    Log.Instance.Add("Restore-Account for '" + newPlayerName + "' is successful!", Log.EntryType.ReceiveMsg);

                    tempPlayerData.MyCastleLayout.playerID = tempPlayerData.PlayerID;
                    tempPlayerData.MyCastleLayout.isValidated = tempPlayerData.IsCastleValidated;
                    tempPlayerData.MyCastleLayout.castleHeartLvl = tempPlayerData.CastleHeartLevel;

                    Singleton<TutorialManager>.Instance.SetAllTutorialsToCompleted();
                    Singleton<GameManager>.Instance.playerData.SavePlayerIDLocally(tempPlayerData.PlayerID);
                    Singleton<GameManager>.Instance.playerData.SavePlayerLoginInfoLocally();
                    Singleton<GameManager>.Instance.playerData.SetIsPlayerVerified();

                    AlertText.Show("Account Recovery Successful!", 2f);

                    Invoke("RestartAfterRestore", 1.5f);
                }
                else {
                    AlertText.Show("Account Recovery Failed.", 2f);
                    Log.Instance.Add("Restore-Account failed.", Log.EntryType.ReceiveMsg);
                }
            }
        }
    }

    private void RestartAfterRestore() {
        Singleton<GameManager>.Instance.RestartApplication(null);
    }

    public void PutAllUserData(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        PlayerData playerData = null;
        string[] dataList = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(dataList[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find User Data.", Log.EntryType.Warning);
            return;
        }

        if(dataList[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(dataList[0]);
                incomingPlayerID = int.Parse(dataList[1]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            bool isMainPlayer = Singleton<GameManager>.Instance.playerData.PlayerID == incomingPlayerID;
            if(isMainPlayer) {
                playerData = Singleton<GameManager>.Instance.playerData;
            }
            else {
                playerData = Singleton<DataManager>.Instance.GetPlayerData(incomingPlayerID);
                if(playerData == null) {
                    playerData = new PlayerData();
                    playerData.PlayerID = incomingPlayerID;
                    playerData.IsPlayerLoggedIn = (int.Parse(dataList[2]) == 1) ? true : false;
                }
                if(Singleton<DataManager>.Instance.GetOtherPlayerData(playerData.PlayerID) == null) {
                    Singleton<GameManager>.Instance.OtherPlayerData.Add(playerData);
                }
            }

            playerData.LastLoginUTC = GameManager.StringToDateTime(dataList[3], false);
            playerData.LastRevengeLoginUTC = playerData.LastLoginUTC;
            playerData.LastLoginBonusUTC = GameManager.StringToDateTime(dataList[4], false);
            playerData.LoginBonusRank = int.Parse(dataList[5]);
            playerData.PlayerLevel = int.Parse(dataList[6]);
            playerData.PlayerExp = int.Parse(dataList[7]);
            playerData.PlayerEnergy = int.Parse(dataList[8]);
            playerData.LastEnergyTickUTC = GameManager.StringToDateTime(dataList[9], false);
            playerData.SoftCash = int.Parse(dataList[10]);
            playerData.HardCash = int.Parse(dataList[11]);
            playerData.Wood = int.Parse(dataList[12]);
            playerData.Iron = int.Parse(dataList[13]);
            playerData.Elixir = int.Parse(dataList[14]);
            playerData.MPRanking = int.Parse(dataList[15]);
            playerData.ShieldEndTime = GameManager.StringToDateTime(dataList[16], false);
            playerData.TotalPVPBattleWins = int.Parse(dataList[17]);
            playerData.TotalPVPBattleLoses = int.Parse(dataList[18]);
            playerData.CastleHeartLevel = int.Parse(dataList[19]);
            playerData.IsCastleValidated = (int.Parse(dataList[20]) == 1) ? true : false;

            string incomingValidationTime = dataList[21];
            playerData.PlayerPartyMembersID = GameManager.ExplodeArray(dataList[22], ARRAY_VALUE_DELIMITER);

            string[] upgradeList = GameManager.ExplodeArrayAsString(dataList[23], ARRAY_VALUE_DELIMITER);
            playerData.CurrentPartyMemberUpgrades = new int[upgradeList.Length][];

            if(dataList.Length >= 25) {
                int tmpID = 0;
                if(int.TryParse(dataList[24], out tmpID)) {
                    playerData.CurrentRotationID = tmpID;
                }
            }
            if(dataList.Length >= 27) {
                playerData.Likes = int.Parse(dataList[26]);
            }
            if(dataList.Length >= 28 && isMainPlayer) {
                playerData.UID = dataList[27];
            }
            if(dataList.Length >= 30 && dataList[29].Length > 0) {
                playerData.LocalyticsCustomerID = dataList[29];
            }
            if(dataList.Length >= 31) {
                playerData.IsNewPVPRotation = (dataList[30] == "1") ? true : false;
            }
            if(dataList.Length >= 32) {
                playerData.BuilderCount = int.Parse(dataList[31]);
            }
            if(dataList.Length >= 33) {
                playerData.CurrentRotationEndDate = GameManager.StringToDateTime(dataList[32], false);
            }
            if(dataList.Length >= 34) {
                playerData.dateCastleModified = GameManager.StringToDateTime(dataList[33], false);
            }

            for(int i = 0; i < playerData.CurrentPartyMemberUpgrades.Length; i++) {
                playerData.CurrentPartyMemberUpgrades[i] = GameManager.ExplodeArray(upgradeList[i], ARRAY_QUANTITY_DELIMITER);
            }

            if(incomingValidationTime != string.Empty && incomingValidationTime != "N/A") {
                playerData.ValidationTime = GameManager.StringToTimeSpan(incomingValidationTime);
            }
            else {
                playerData.ValidationTime = new TimeSpan(0, 0, 0);
            }

            if(playerData.PlayerPartyMembersID.Length < 3) {
                int[] temp = new int[3];
                for(int i = 0; i < temp.Length; i++) {
                    if(playerData.PlayerPartyMembersID.Length >= (i + 1))
                        temp[i] = playerData.PlayerPartyMembersID[i];
                }
                playerData.PlayerPartyMembersID = temp;
            }

            playerData.MyCastleLayout.playerID = playerData.PlayerID;
            playerData.MyCastleLayout.isValidated = playerData.IsCastleValidated;
            playerData.MyCastleLayout.castleHeartLvl = playerData.CastleHeartLevel;

            playerData.IsPlayerDataLoaded = true;

            Log.Instance.Add("Received UserData for Player #" + incomingPlayerID, Log.EntryType.ReceiveMsg);
        }
    }

    public void PutAllUserAchievementData(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        PlayerData playerData = null;
        string[] dataList = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(dataList[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find User Achievement Data.", Log.EntryType.Warning);
            return;
        }

        if(dataList[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(dataList[0]);
                incomingPlayerID = int.Parse(dataList[1]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            bool isMainPlayer = Singleton<GameManager>.Instance.playerData.PlayerID == incomingPlayerID;
            if(isMainPlayer) {
                playerData = Singleton<GameManager>.Instance.playerData;
            }
            else {
                playerData = Singleton<DataManager>.Instance.GetPlayerData(incomingPlayerID);
                if(playerData == null) {
                    playerData = new PlayerData();
                    playerData.PlayerID = incomingPlayerID;
                }
                if(Singleton<DataManager>.Instance.GetOtherPlayerData(playerData.PlayerID) == null) {
                    Singleton<GameManager>.Instance.OtherPlayerData.Add(playerData);
                }
            }

            playerData.AchievementsStatus = GameManager.ExplodeArray(dataList[21], ARRAY_VALUE_DELIMITER);
            playerData.IsAchievementDataLoaded = true;

            Log.Instance.Add("Received Achievement Data for Player #" + incomingPlayerID, Log.EntryType.ReceiveMsg);
        }
    }

    public void PutAllCityStarMasteryData(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        PlayerData playerData = null;
        string[] dataList = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(dataList[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find User Achievement Data.", Log.EntryType.Warning);
            return;
        }

        if(dataList[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(dataList[0]);
                incomingPlayerID = int.Parse(dataList[1]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            bool isMainPlayer = Singleton<GameManager>.Instance.playerData.PlayerID == incomingPlayerID;
            if(isMainPlayer) {
                playerData = Singleton<GameManager>.Instance.playerData;
            }
            else {
                playerData = Singleton<DataManager>.Instance.GetPlayerData(incomingPlayerID);
                if(playerData == null) {
                    playerData = new PlayerData();
                    playerData.PlayerID = incomingPlayerID;
                }
                if(Singleton<DataManager>.Instance.GetOtherPlayerData(playerData.PlayerID) == null) {
                    Singleton<GameManager>.Instance.OtherPlayerData.Add(playerData);
                }
            }
            playerData.CityStarMasteryBitList = GameManager.ExplodeArray(dataList[2], ARRAY_VALUE_DELIMITER);
            playerData.IsCityStarMasteryLoaded = true;

            Log.Instance.Add("Received City Star Mastery Data for Player #" + incomingPlayerID, Log.EntryType.ReceiveMsg);
        }
    }

    public void PutUserOwnedItemData(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        PlayerData playerData = null;
        string[] dataList = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(dataList[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find Items for User.", Log.EntryType.Warning);
            return;
        }

        if(dataList[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(dataList[0]);
                incomingPlayerID = int.Parse(dataList[1]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            bool isMainPlayer = Singleton<GameManager>.Instance.playerData.PlayerID == incomingPlayerID;
            if(isMainPlayer) {
                string[] playerWeapons = GameManager.ExplodeArrayAsString(dataList[2], ARRAY_VALUE_DELIMITER);
                for(int i = 0; i < playerWeapons.Length; i++) {
                    #region addWeaponUpgrade
                    int[] tmp = GameManager.ExplodeArray(playerWeapons[i], ARRAY_QUANTITY_DELIMITER);
                    if(tmp.Length > 1)
                        InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetWeaponData(tmp[0], tmp[1]), false);
                    else if(tmp.Length > 0)
                        InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetWeaponData(tmp[0], 1), false);
                    #endregion
                }
                playerWeapons = GameManager.ExplodeArrayAsString(dataList[3], ARRAY_VALUE_DELIMITER);
                for(int az = 0; az < playerWeapons.Length; az++) {
                    #region addHeadArmourUpgrade
                    int[] tmp = GameManager.ExplodeArray(playerWeapons[az], ARRAY_QUANTITY_DELIMITER);
                    if(tmp.Length > 1)
                        InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetHeadArmourData(tmp[0], tmp[1]), false);
                    else if(tmp.Length > 0)
                        InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetHeadArmourData(tmp[0], 1), false);
                    #endregion
                }
                playerWeapons = GameManager.ExplodeArrayAsString(dataList[4], ARRAY_VALUE_DELIMITER);
                for(int az = 0; az < playerWeapons.Length; az++) {
                    #region addTopArmourUpgrade
                    int[] tmp = GameManager.ExplodeArray(playerWeapons[az], ARRAY_QUANTITY_DELIMITER);
                    if(tmp.Length > 1)
                        InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetTopArmourData(tmp[0], tmp[1]), false);
                    else if(tmp.Length > 0)
                        InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetTopArmourData(tmp[0], 1), false);
                    #endregion
                }
                playerWeapons = GameManager.ExplodeArrayAsString(dataList[5], ARRAY_VALUE_DELIMITER);
                for(int az = 0; az < playerWeapons.Length; az++) {
                    #region addBottomArmourUpgrade
                    int[] tmp = GameManager.ExplodeArray(playerWeapons[az], ARRAY_QUANTITY_DELIMITER);
                    if(tmp.Length > 1)
                        InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetBottomArmourData(tmp[0], tmp[1]), false);
                    else if(tmp.Length > 0)
                        InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetBottomArmourData(tmp[0], 1), false);
                    #endregion
                }
                playerWeapons = GameManager.ExplodeArrayAsString(dataList[6], ARRAY_VALUE_DELIMITER);
                for(int az = 0; az < playerWeapons.Length; az++) {
                    #region addPetUpgrade
                    int[] tmp = GameManager.ExplodeArray(playerWeapons[az], ARRAY_QUANTITY_DELIMITER);
                    if(tmp.Length > 1)
                        InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetPetData(tmp[0], tmp[1]), false);
                    else if(tmp.Length > 0)
                        InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetPetData(tmp[0], 1), false);
                    #endregion
                }
                // Room Skins
                if(dataList.Length > 7) {
                    Singleton<GameManager>.Instance.playerData.RoomSkinsOwned = GameManager.ExplodeArrayAsList(dataList[7], ARRAY_VALUE_DELIMITER);
                }

                InventoryManager.Instance.isOwnedItemsLoaded = true;

                Log.Instance.Add("Received Owned Item Data for Player #" + incomingPlayerID, Log.EntryType.ReceiveMsg);
            }
        }
    }

    public void PutCharacterData(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        PlayerData playerData = null;
        string[] dataList = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1, incomingPlayerID = -1, incomingCharID = -1;

        if(dataList[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find Characters for User.", Log.EntryType.Warning);
            return;
        }

        if(dataList[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(dataList[0]);
                incomingPlayerID = int.Parse(dataList[1]);
                incomingCharID = int.Parse(dataList[2]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        if(IsConnectIDActive(incomingConnectID)) {
            CharacterData playerChar = Singleton<GameManager>.Instance.PlayerCharDataList.Find((CharacterData el) => { return el.id == incomingCharID; });

            if(playerChar != null) {
                playerChar.charEquips = GameManager.ExplodeArray(dataList[4], ARRAY_VALUE_DELIMITER);
                playerChar.charLevel = int.Parse(dataList[5]);
                playerChar.charExp = int.Parse(dataList[6]);
                playerChar.charTotalKills = int.Parse(dataList[7]);
                playerChar.charTotalDeaths = int.Parse(dataList[8]);
                playerChar.charTotalBattles = int.Parse(dataList[9]);
                playerChar.charState = (RecruitState)int.Parse(dataList[10]);
                playerChar.isDBDataLoaded = true;
            }
            Singleton<GameManager>.Instance.playerData.IsCharacterDataLoaded = true;

            Log.Instance.Add("Received Character Data for Player #" + incomingPlayerID + " CharID# " + incomingCharID, Log.EntryType.ReceiveMsg);
        }
    }

    public void PutAllCharacterData(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        int tempIndex = pData.IndexOf(MYSQL_HEADER_DELIMITER);

        // its possible that there is no data in the result set.
        if(tempIndex < 0) {
            tempIndex = pData.Length;
        }

        // split the headers
        string headerString = pData.Substring(0, tempIndex);
        string[] headerList = headerString.Split(ARRAY_DELIMITER.ToCharArray());

        // parse the headers
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(headerList[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find Character Data.", Log.EntryType.Warning);
            return;
        }

        if(headerList[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(headerList[0]);
                incomingPlayerID = int.Parse(headerList[1]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        // if the request id matches an active id in the request list
        if(IsConnectIDActive(incomingConnectID)) {
            // split the data into rows
            String dataString = new string(pData.ToCharArray());
            dataString = dataString.Remove(0, tempIndex);
            dataString = dataString.Replace(MYSQL_HEADER_DELIMITER, string.Empty);
            string[] rowList = dataString.Split(MYSQL_RESULT_DELIMITER.ToCharArray());

            // split each row into column
            for(int k = 0; k < rowList.Length; k++) {
                if(rowList[k].Length == 0) { continue; }
                string[] columnList = rowList[k].Split(ARRAY_DELIMITER.ToCharArray());

                int thisCharID = int.Parse(columnList[0]);

                CharacterData playerChar = Singleton<GameManager>.Instance.PlayerCharDataList.Find((CharacterData el) => { return el.id == thisCharID; });

                if(playerChar != null) {
                    playerChar.charEquips = GameManager.ExplodeArray(columnList[2], ARRAY_VALUE_DELIMITER);
                    playerChar.charLevel = int.Parse(columnList[3]);
                    playerChar.charExp = int.Parse(columnList[4]);
                    playerChar.charTotalKills = int.Parse(columnList[5]);
                    playerChar.charTotalDeaths = int.Parse(columnList[6]);
                    playerChar.charTotalBattles = int.Parse(columnList[7]);
                    playerChar.charState = (RecruitState)int.Parse(columnList[8]);
                    playerChar.isDBDataLoaded = true;

                    Log.Instance.Add("Received Data for Character #" + thisCharID + " for Player #" + incomingPlayerID, Log.EntryType.ReceiveMsg);
                }
            }

            Singleton<GameManager>.Instance.playerData.IsCharacterDataLoaded = true;
        }
    }

    public void PutAllPlaceablesData(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        int tempIndex = pData.IndexOf(MYSQL_HEADER_DELIMITER);

        // its possible that there is no data in the result set.
        if(tempIndex < 0) {
            tempIndex = pData.Length;
        }

        // split the headers
        string headerString = pData.Substring(0, tempIndex);
        string[] headerList = headerString.Split(ARRAY_DELIMITER.ToCharArray());

        // parse the headers
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(headerList[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find Placeable Data.", Log.EntryType.Warning);

            incomingConnectID = int.Parse(headerList[1]);
            incomingPlayerID = int.Parse(headerList[2]);
            PlayerData tmpLoadedPlayer = Singleton<DataManager>.Instance.GetPlayerData(incomingPlayerID);
            if(tmpLoadedPlayer == null)
                Debug.LogError("Could not find PlayerData");
            else
                tmpLoadedPlayer.IsPlaceableDataLoaded = true;
            return;
        }

        if(headerList[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(headerList[0]);
                incomingPlayerID = int.Parse(headerList[1]);
            }
            catch(System.FormatException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.LogError("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        // if the request id matches an active id in the request list
        if(IsConnectIDActive(incomingConnectID)) {
            // split the data into rows
            String dataString = new string(pData.ToCharArray());
            dataString = dataString.Remove(0, tempIndex);
            dataString = dataString.Replace(MYSQL_HEADER_DELIMITER, string.Empty);
            string[] rowList = dataString.Split(MYSQL_RESULT_DELIMITER.ToCharArray());

            PlayerData tmpLoadedPlayer = Singleton<DataManager>.Instance.GetPlayerData(incomingPlayerID);
            if(tmpLoadedPlayer == null)
                Debug.LogError("Could not find PlayerData");
            // split each row into column
            for(int k = 0; k < rowList.Length; k++) {
                if(rowList[k].Length == 0) { continue; }
                string[] columnList = rowList[k].Split(ARRAY_DELIMITER.ToCharArray());

                int thisPlaceableID = int.Parse(columnList[0]);

                PlaceableData placeableData = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetPlaceableData(thisPlaceableID);

                if(placeableData == null) {
                    placeableData = new PlaceableData();
                }

                if(placeableData != null) {
                    placeableData.playerID = incomingPlayerID;
                    placeableData.placeableID = thisPlaceableID;
                    placeableData.objectType = (ActorType)int.Parse(columnList[1]);
                    placeableData.objectID = int.Parse(columnList[2]);
                    placeableData.playerRoomID = int.Parse(columnList[3]);
                    placeableData.roomID = int.Parse(columnList[4]);
                    placeableData.publishTileID = int.Parse(columnList[5]);
                    placeableData.currentTileID = int.Parse(columnList[6]);
                    placeableData.upgradeLvl = int.Parse(columnList[7]);
                    placeableData.lastCollectTime = columnList[8];
                    placeableData.lastUpgradeTime = columnList[9];
                    placeableData.rotIteration = (RotationIteration)int.Parse(columnList[10]);
                    placeableData.repairStartTime = GameManager.StringToDateTime((columnList.Length > 11) ? columnList[11] : string.Empty, true);
                    placeableData.isValidated = (int.Parse(columnList[12]) == 1) ? true : false;
                    placeableData.isDBDataLoaded = true;

                    Log.Instance.Add("Received Data for Placeable #" + thisPlaceableID + " for Player #" + incomingPlayerID, Log.EntryType.ReceiveMsg);
                }

                RoomLayout roomLayout = tmpLoadedPlayer.MyCastleLayout.GetRoomLayout(placeableData.playerRoomID);
                if(roomLayout != null && !roomLayout.roomObjects.Contains(placeableData)) {
                    roomLayout.roomObjects.Add(placeableData);
                }
            }

            tmpLoadedPlayer.IsPlaceableDataLoaded = true;
        }
    }

    public void PutAllRoomsData(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        int tempIndex = pData.IndexOf(MYSQL_HEADER_DELIMITER);

        // its possible that there is no data in the result set.
        if(tempIndex < 0) {
            tempIndex = pData.Length;
        }

        // split the headers
        string headerString = pData.Substring(0, tempIndex);
        string[] headerList = headerString.Split(ARRAY_DELIMITER.ToCharArray());

        // parse the headers
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(headerList[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find Room Data.", Log.EntryType.Warning);

            incomingConnectID = int.Parse(headerList[1]);
            incomingPlayerID = int.Parse(headerList[2]);
            PlayerData tmpLoadedPlayer = Singleton<DataManager>.Instance.GetPlayerData(incomingPlayerID);
            if(tmpLoadedPlayer == null)
                Debug.LogError("Could not find PlayerData");
            else
                tmpLoadedPlayer.IsRoomsDataLoaded = true;
            return;
        }

        if(headerList[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(headerList[0]);
                incomingPlayerID = int.Parse(headerList[1]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        // if the request id matches an active id in the request list
        if(IsConnectIDActive(incomingConnectID)) {
            // split the data into rows
            String dataString = new string(pData.ToCharArray());
            dataString = dataString.Remove(0, tempIndex);
            dataString = dataString.Replace(MYSQL_HEADER_DELIMITER, string.Empty);
            string[] rowList = dataString.Split(MYSQL_RESULT_DELIMITER.ToCharArray());

            PlayerData tmpLoadedPlayer = Singleton<DataManager>.Instance.GetPlayerData(incomingPlayerID);
            if(tmpLoadedPlayer == null)
                Debug.LogError("Could not find PlayerData");
            // split each row into column
            for(int k = 0; k < rowList.Length; k++) {
                if(rowList[k].Length == 0) { continue; }
                string[] columnList = rowList[k].Split(ARRAY_DELIMITER.ToCharArray());

                int thisPlayerRoomID = int.Parse(columnList[0]);

                RoomLayout roomLayout = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetRoomLayout(thisPlayerRoomID);
                if(roomLayout == null) {
                    roomLayout = new RoomLayout();
                }

                if(roomLayout != null) {
                    roomLayout.roomData.playerID = incomingPlayerID;
                    roomLayout.roomData.playerRoomID = thisPlayerRoomID;
                    roomLayout.roomData.roomID = int.Parse(columnList[1]);
                    roomLayout.roomData.skinData = Singleton<DataManager>.Instance.GetSkinData(int.Parse(columnList[2]));
                    roomLayout.roomData.publishRoomTileID = int.Parse(columnList[3]);
                    roomLayout.roomData.roomTileID = int.Parse(columnList[4]);
                    roomLayout.roomData.isValidated = (int.Parse(columnList[5]) == 1) ? true : false;
                    roomLayout.roomData.upgradeLevel = int.Parse(columnList[6]);
                    roomLayout.roomData.rotIteration = (RotationIteration)int.Parse(columnList[7]);
                    roomLayout.roomData.isDBDataLoaded = true;

                    Log.Instance.Add("Received Data for Room #" + thisPlayerRoomID + " for Player #" + incomingPlayerID, Log.EntryType.ReceiveMsg);
                }

                roomLayout.roomData.roomName = Singleton<DataManager>.Instance.GetRoomName(roomLayout.roomData.roomID);

                if(roomLayout.roomData.roomID == Singleton<DataManager>.Instance.GetRoomLayoutDataID(RoomType.CastleHeartRoom.ToString())) {
                    tmpLoadedPlayer.MyCastleLayout.heartRoomLayout = roomLayout;
                }
                else if(roomLayout.roomData.roomID == Singleton<DataManager>.Instance.GetRoomLayoutDataID(RoomType.Dock.ToString())) {
                    tmpLoadedPlayer.MyCastleLayout.dockRoomLayout = roomLayout;
                }
                else {
                    if(!tmpLoadedPlayer.MyCastleLayout.theOtherRooms.Contains(roomLayout))
                        tmpLoadedPlayer.MyCastleLayout.theOtherRooms.Add(roomLayout);
                }
            }

            tmpLoadedPlayer.IsRoomsDataLoaded = true;
        }
    }

    public void PutMatchingOpponentData(string pData) {
        Singleton<DataManager>.Instance.numMatchedOpponents = 0;
        if(!CheckIncomingData(pData)) {
            return;
        }

        int tempIndex = pData.IndexOf(MYSQL_HEADER_DELIMITER);

        // its possible that there is no data in the result set.
        if(tempIndex < 0) {
            tempIndex = pData.Length;
        }

        // split the headers
        string headerString = pData.Substring(0, tempIndex);
        string[] headerList = headerString.Split(ARRAY_DELIMITER.ToCharArray());

        // parse the headers
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(headerList[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find opponents.", Log.EntryType.Warning);
            return;
        }

        if(headerList[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(headerList[0]);
                incomingPlayerID = int.Parse(headerList[1]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        // if the request id matches an active id in the request list
        if(IsConnectIDActive(incomingConnectID)) {
            // split the data into rows
            String dataString = new string(pData.ToCharArray());
            dataString = dataString.Remove(0, tempIndex);
            dataString = dataString.Replace(MYSQL_HEADER_DELIMITER, string.Empty);
            string[] rowList = dataString.Split(MYSQL_RESULT_DELIMITER.ToCharArray());

            if(rowList.Length > 0 && rowList[0] != string.Empty) {

                // split each row into column
                for(int k = 0; k < rowList.Length; k++) {
                    string[] columnList = rowList[k].Split(ARRAY_DELIMITER.ToCharArray());

                    int thisMatchID = int.Parse(columnList[0]);
                    if(thisMatchID == incomingPlayerID) { continue; }

                    PlayerData playerData = Singleton<GameManager>.Instance.OtherPlayerData.Find((PlayerData el) => { return el.PlayerID == thisMatchID; });
                    if(playerData == null) {
                        playerData = new PlayerData();
                        playerData.PlayerID = thisMatchID;
                        Singleton<GameManager>.Instance.OtherPlayerData.Insert(0, playerData);
                    }
                    else {
                        playerData._IsAttacked = false;
                        playerData._lastTimeLoaded = DateTime.Now;
                    }

                    playerData.PlayerName = columnList[1];

                    playerData.PlayerLevel = int.Parse(columnList[2]);
                    playerData.PlayerExp = int.Parse(columnList[3]);
                    playerData.SoftCash = int.Parse(columnList[4]);
                    playerData.HardCash = int.Parse(columnList[5]);
                    playerData.Wood = int.Parse(columnList[6]);
                    playerData.Iron = int.Parse(columnList[7]);
                    playerData.Elixir = int.Parse(columnList[8]);

                    if(playerData.MPRanking == 0) {
                        playerData.MPRanking = int.Parse(columnList[9]);
                    }

                    playerData.ShieldEndTime = GameManager.StringToDateTime(columnList[10], false);
                    playerData.TotalPVPBattleWins = int.Parse(columnList[11]);
                    playerData.TotalPVPBattleLoses = int.Parse(columnList[12]);
                    playerData.CastleHeartLevel = int.Parse(columnList[13]);
                    playerData.IsCastleValidated = (int.Parse(columnList[14]) == 1) ? true : false;

                    string incomingValidationTime = columnList[15];
                    playerData.PlayerPartyMembersID = GameManager.ExplodeArray(columnList[16], ARRAY_VALUE_DELIMITER);

                    string[] upgradeList = GameManager.ExplodeArrayAsString(columnList[17], ARRAY_VALUE_DELIMITER);
                    playerData.CurrentPartyMemberUpgrades = new int[upgradeList.Length][];

                    playerData.IsPlayerLoggedIn = (int.Parse(columnList[18]) == 1) ? true : false;
                    if(columnList.Length >= 22) {
                        playerData.Likes = int.Parse(columnList[20]);
                        playerData.IsLiked = (int.Parse(columnList[21]) == 1) ? true : false;
                    }

                    if(columnList.Length >= 23) {
                        playerData.LocalyticsCustomerID = columnList[22];
                    }

                    if(incomingValidationTime != string.Empty && incomingValidationTime != "N/A") {
                        playerData.ValidationTime = GameManager.StringToTimeSpan(columnList[15]);
                    }
                    else {
                        playerData.ValidationTime = new TimeSpan(0, 0, 0);
                    }

                    playerData.MyCastleLayout.playerID = playerData.PlayerID;
                    playerData.MyCastleLayout.isValidated = playerData.IsCastleValidated;
                    playerData.MyCastleLayout.castleHeartLvl = playerData.CastleHeartLevel;

                    Singleton<DataManager>.Instance.numMatchedOpponents++;
                }

                Log.Instance.Add("Received Opponent Data for " + rowList.Length + " opponents.", Log.EntryType.ReceiveMsg);
            }
        }
    }

    public void PutRevengeBattleLogs(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }
        Singleton<DataManager>.Instance.LastRevengePlayersUpdated = System.DateTime.Now;
        int tempIndex = pData.IndexOf(MYSQL_HEADER_DELIMITER);

        // its possible that there is no data in the result set.
        if(tempIndex < 0) {
            tempIndex = pData.Length;
        }

        // split the headers
        string headerString = pData.Substring(0, tempIndex);
        string[] headerList = headerString.Split(ARRAY_DELIMITER.ToCharArray());

        // parse the headers
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(headerList[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find opponents.", Log.EntryType.Warning);
            return;
        }

        if(headerList[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(headerList[0]);
                incomingPlayerID = int.Parse(headerList[1]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        // if the request id matches an active id in the request list
        if(IsConnectIDActive(incomingConnectID)) {
            // split the data into rows
            String dataString = new string(pData.ToCharArray());
            dataString = dataString.Remove(0, dataString.IndexOf(MYSQL_HEADER_DELIMITER) + MYSQL_HEADER_DELIMITER.Length);
            string[] primaryRows = dataString.Split(new string[] { MYSQL_HEADER_DELIMITER }, StringSplitOptions.None);

            // split battle logs
            string[] battleRows = primaryRows[0].Split(MYSQL_RESULT_DELIMITER.ToCharArray());
            for(int k = 0; k < battleRows.Length; k++) {
                if(battleRows[k].Length == 0) { continue; }
                string[] columnList = battleRows[k].Split(ARRAY_DELIMITER.ToCharArray());

                int entryID = int.Parse(columnList[0]);
                BattleLogEntry battleLogEntry = Singleton<DataManager>.Instance.RevengeLogList.Find((BattleLogEntry el) => { return el.entryID == entryID; });
                if(battleLogEntry == null) {
                    battleLogEntry = new BattleLogEntry();
                    battleLogEntry.entryID = entryID;
                    Singleton<DataManager>.Instance.RevengeLogList.Add(battleLogEntry);
                }

                battleLogEntry.cityID = int.Parse(columnList[1]);
                battleLogEntry.isRevengeBattle = (int.Parse(columnList[2]) == 1) ? true : false;
                battleLogEntry.isAvengeBattle = (int.Parse(columnList[3]) == 1) ? true : false;
                battleLogEntry.revengeBattleID = int.Parse(columnList[4]);
                battleLogEntry.avengeBattleID = int.Parse(columnList[5]);
                battleLogEntry.attackerID = int.Parse(columnList[6]);
                battleLogEntry.attackerName = columnList[7];
                battleLogEntry.defenderID = int.Parse(columnList[8]);
                battleLogEntry.defenderName = columnList[9];
                battleLogEntry.winnerID = int.Parse(columnList[10]);
                battleLogEntry.softCashWon = int.Parse(columnList[11]);
                battleLogEntry.woodWon = int.Parse(columnList[12]);
                battleLogEntry.ironWon = int.Parse(columnList[13]);
                battleLogEntry.elixirWon = int.Parse(columnList[14]);
                battleLogEntry.isCashSplit = (int.Parse(columnList[15]) == 1) ? true : false;
                battleLogEntry.rewardAvailable = (int.Parse(columnList[16]) == 1) ? true : false;
                battleLogEntry.canRevenge = (int.Parse(columnList[17]) == 1) ? true : false;
                battleLogEntry.canAvenge = (int.Parse(columnList[18]) == 1) ? true : false;
                battleLogEntry.timeStamp = columnList[19];
                battleLogEntry.attackingChars = GameManager.ExplodeArray(columnList[20], ARRAY_VALUE_DELIMITER);
                battleLogEntry.defendingChars = GameManager.ExplodeArray(columnList[21], ARRAY_VALUE_DELIMITER);
                string[] upgradeList = GameManager.ExplodeArrayAsString(columnList[22], ARRAY_VALUE_DELIMITER);
                battleLogEntry.attackingCharUpgrades = new int[upgradeList.Length][];
                for(int i = 0; i < battleLogEntry.attackingCharUpgrades.Length; i++) {
                    battleLogEntry.attackingCharUpgrades[i] = GameManager.ExplodeArray(upgradeList[i], ARRAY_QUANTITY_DELIMITER);
                }
                upgradeList = GameManager.ExplodeArrayAsString(columnList[23], ARRAY_VALUE_DELIMITER);
                battleLogEntry.defendingCharUpgrades = new int[upgradeList.Length][];
                for(int i = 0; i < battleLogEntry.defendingCharUpgrades.Length; i++) {
                    battleLogEntry.defendingCharUpgrades[i] = GameManager.ExplodeArray(upgradeList[i], ARRAY_QUANTITY_DELIMITER);
                }
                if(columnList.Length >= 25) {
                    battleLogEntry.isNew = (int.Parse(columnList[24]) == 1) ? true : false;
                }
                if(columnList.Length >= 26) {
                    battleLogEntry.timeTaken = new TimeSpan(long.Parse(columnList[25]) * 1000);
                }
                if(columnList.Length >= 27) {
                    battleLogEntry.detailsID = int.Parse(columnList[26]);
                }
                if(columnList.Length >= 28) {
                    battleLogEntry.dateAdded = GameManager.StringToDateTime(columnList[27], false);
                }

            }

            Singleton<GameManager>.Instance.AllBattleLogs.Reverse();

            // split player list
            battleRows = primaryRows[1].Split(MYSQL_RESULT_DELIMITER.ToCharArray());

            // split each row into column
            if(battleRows.Length > 0 && battleRows[0] != string.Empty) {
                for(int k = 0; k < battleRows.Length; k++) {
                    if(battleRows[k].Length == 0) { continue; }
                    string[] columnList = battleRows[k].Split(ARRAY_DELIMITER.ToCharArray());

                    int thisPlayerID = int.Parse(columnList[0]);
                    if(thisPlayerID == incomingPlayerID) { continue; }

                    PlayerData playerData = Singleton<DataManager>.Instance.GetPlayerData(thisPlayerID);
                    if(playerData == null) {
                        playerData = new PlayerData();
                        playerData.PlayerID = thisPlayerID;
                    }
                    else {
                        playerData._IsAttacked = false;
                        playerData._lastTimeLoaded = DateTime.Now;
                    }
                    if(Singleton<DataManager>.Instance.GetRevengePlayerData(playerData.PlayerID) == null) {
                        Singleton<DataManager>.Instance.RevengePlayers.Insert(0, playerData);
                    }

                    playerData.PlayerName = columnList[1];

                    playerData.PlayerLevel = int.Parse(columnList[2]);
                    playerData.PlayerExp = int.Parse(columnList[3]);
                    playerData.SoftCash = int.Parse(columnList[4]);
                    playerData.HardCash = int.Parse(columnList[5]);
                    playerData.Wood = int.Parse(columnList[6]);
                    playerData.Iron = int.Parse(columnList[7]);
                    playerData.Elixir = int.Parse(columnList[8]);

                    if(playerData.MPRanking == 0) {
                        playerData.MPRanking = int.Parse(columnList[9]);
                    }

                    playerData.ShieldEndTime = GameManager.StringToDateTime(columnList[10], false);
                    playerData.TotalPVPBattleWins = int.Parse(columnList[11]);
                    playerData.TotalPVPBattleLoses = int.Parse(columnList[12]);
                    playerData.CastleHeartLevel = int.Parse(columnList[13]);
                    playerData.IsCastleValidated = (int.Parse(columnList[14]) == 1) ? true : false;

                    string incomingValidationTime = columnList[15];
                    playerData.PlayerPartyMembersID = GameManager.ExplodeArray(columnList[16], ARRAY_VALUE_DELIMITER);

                    string[] upgradeList = GameManager.ExplodeArrayAsString(columnList[17], ARRAY_VALUE_DELIMITER);
                    playerData.CurrentPartyMemberUpgrades = new int[upgradeList.Length][];

                    playerData.IsPlayerLoggedIn = (int.Parse(columnList[18]) == 1) ? true : false;

                    if(incomingValidationTime != string.Empty && incomingValidationTime != "N/A") {
                        playerData.ValidationTime = GameManager.StringToTimeSpan(columnList[15]);
                    }
                    else {
                        playerData.ValidationTime = new TimeSpan(0, 0, 0);
                    }

                    playerData.MyCastleLayout.playerID = playerData.PlayerID;
                    playerData.MyCastleLayout.isValidated = playerData.IsCastleValidated;
                    playerData.MyCastleLayout.castleHeartLvl = playerData.CastleHeartLevel;
                }
            }
        }
    }

    public void PutTopPlayers(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }

        int tempIndex = pData.IndexOf(MYSQL_HEADER_DELIMITER);

        // its possible that there is no data in the result set.
        if(tempIndex < 0) {
            tempIndex = pData.Length;
        }

        // split the headers
        string headerString = pData.Substring(0, tempIndex);
        string[] headerList = headerString.Split(ARRAY_DELIMITER.ToCharArray());

        // parse the headers
        int incomingConnectID = -1, incomingPlayerID = -1, incomingBadgeID = 0;

        if(headerList[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find any players.", Log.EntryType.Warning);
            return;
        }

        if(headerList[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(headerList[0]);
                incomingPlayerID = int.Parse(headerList[1]);
                if(headerList.Length >= 3) {
                    incomingBadgeID = int.Parse(headerList[2]);
                }
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        // if the request id matches an active id in the request list
        if(IsConnectIDActive(incomingConnectID)) {
            if(incomingBadgeID > 0) {
                if(incomingBadgeID == Singleton<DataManager>.Instance.CurrentLeaderboardBadge.id) {
                    Singleton<DataManager>.Instance.LastTopRankedPlayersCurrentBadgeUpdate = DateTime.Now;
                }
                else {
                    return;
                }
            }
            else {
                Singleton<DataManager>.Instance.LastTopRankedPlayersOverallUpdate = DateTime.Now;
            }

            // split the data into rows
            String dataString = new string(pData.ToCharArray());
            dataString = dataString.Remove(0, tempIndex);
            dataString = dataString.Replace(MYSQL_HEADER_DELIMITER, string.Empty);
            string[] rowList = dataString.Split(MYSQL_RESULT_DELIMITER.ToCharArray());

            if(rowList.Length > 0 && rowList[0] != string.Empty) {

                // split each row into column
                for(int k = 0; k < rowList.Length; k++) {
                    string[] columnList = rowList[k].Split(ARRAY_DELIMITER.ToCharArray());

                    int thisPlayerID = int.Parse(columnList[0]);

                    PlayerData playerData = Singleton<DataManager>.Instance.GetPlayerData(thisPlayerID);
                    if(playerData == null) {
                        playerData = new PlayerData();
                        playerData.PlayerID = thisPlayerID;
                    }

                    if(incomingBadgeID == 0 && Singleton<DataManager>.Instance.GetTopPlayerDataOverall(playerData.PlayerID) == null) {
                        Singleton<DataManager>.Instance.TopRankedPlayersOverall.Add(playerData);
                    }

                    playerData.PlayerName = columnList[1];

                    playerData.PlayerLevel = int.Parse(columnList[2]);
                    playerData.PlayerExp = int.Parse(columnList[3]);
                    playerData.SoftCash = int.Parse(columnList[4]);
                    playerData.HardCash = int.Parse(columnList[5]);
                    playerData.Wood = int.Parse(columnList[6]);
                    playerData.Iron = int.Parse(columnList[7]);
                    playerData.Elixir = int.Parse(columnList[8]);

                    if(playerData.MPRanking == 0) {
                        playerData.MPRanking = int.Parse(columnList[9]);
                    }

                    playerData.ShieldEndTime = GameManager.StringToDateTime(columnList[10], false);
                    playerData.TotalPVPBattleWins = int.Parse(columnList[11]);
                    playerData.TotalPVPBattleLoses = int.Parse(columnList[12]);
                    playerData.CastleHeartLevel = int.Parse(columnList[13]);
                    playerData.IsCastleValidated = (int.Parse(columnList[14]) == 1) ? true : false;

                    string incomingValidationTime = columnList[15];
                    playerData.PlayerPartyMembersID = GameManager.ExplodeArray(columnList[16], ARRAY_VALUE_DELIMITER);

                    string[] upgradeList = GameManager.ExplodeArrayAsString(columnList[17], ARRAY_VALUE_DELIMITER);
                    playerData.CurrentPartyMemberUpgrades = new int[upgradeList.Length][];

                    playerData.IsPlayerLoggedIn = (int.Parse(columnList[18]) == 1) ? true : false;

                    if(columnList.Length >= 22) {
                        playerData.Likes = int.Parse(columnList[20]);
                        playerData.IsLiked = (int.Parse(columnList[21]) == 1) ? true : false;
                    }
                    if(columnList.Length >= 23) {
                        playerData.LocalyticsCustomerID = columnList[22];
                    }

                    if(incomingValidationTime != string.Empty && incomingValidationTime != "N/A") {
                        playerData.ValidationTime = GameManager.StringToTimeSpan(columnList[15]);
                    }
                    else {
                        playerData.ValidationTime = new TimeSpan(0, 0, 0);
                    }

                    playerData.MyCastleLayout.playerID = playerData.PlayerID;
                    playerData.MyCastleLayout.isValidated = playerData.IsCastleValidated;
                    playerData.MyCastleLayout.castleHeartLvl = playerData.CastleHeartLevel;

                    BadgeData badgeData = playerData.GetCurrentBadge();
                    if(incomingBadgeID > 0 && badgeData != null && Singleton<DataManager>.Instance.CurrentLeaderboardBadge != null && badgeData.id == Singleton<DataManager>.Instance.CurrentLeaderboardBadge.id) {
                        if(Singleton<DataManager>.Instance.GetTopPlayerDataCurrentBadge(playerData.PlayerID) == null) {
                            Singleton<DataManager>.Instance.TopRankedPlayersCurrentBadge.Add(playerData);
                        }
                    }
                }
            }

            Log.Instance.Add("Received PlayerData for Top Players.", Log.EntryType.ReceiveMsg);
        }
    }

    public void PutTopLikedPlayers(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }
        Singleton<DataManager>.Instance.LastTopLikedPlayersUpdate = System.DateTime.Now;

        int tempIndex = pData.IndexOf(MYSQL_HEADER_DELIMITER);

        // its possible that there is no data in the result set.
        if(tempIndex < 0) {
            tempIndex = pData.Length;
        }

        // split the headers
        string headerString = pData.Substring(0, tempIndex);
        string[] headerList = headerString.Split(ARRAY_DELIMITER.ToCharArray());

        // parse the headers
        int incomingConnectID = -1, incomingPlayerID = -1;

        if(headerList[0].ToString() == "N/A") {
            Log.Instance.Add("Couldn't find any players.", Log.EntryType.Warning);
            return;
        }

        if(headerList[0] == string.Empty) {
            Log.Instance.Add("Error reading from stream. ");
            errorReadingStream = true;
            return;
        }
        else {
            try {
                incomingConnectID = int.Parse(headerList[0]);
                incomingPlayerID = int.Parse(headerList[1]);
            }
            catch(UnityException ex) {
                Log.Instance.Add("Error reading from stream: " + ex.ToString());
                Debug.Log("Error reading from stream: " + ex.ToString());
                errorReadingStream = true;
                return;
            }
        }

        // if the request id matches an active id in the request list
        if(IsConnectIDActive(incomingConnectID)) {
            // split the data into rows
            String dataString = new string(pData.ToCharArray());
            dataString = dataString.Remove(0, tempIndex);
            dataString = dataString.Replace(MYSQL_HEADER_DELIMITER, string.Empty);
            string[] rowList = dataString.Split(MYSQL_RESULT_DELIMITER.ToCharArray());

            if(rowList.Length > 0 && rowList[0] != string.Empty) {

                // split each row into column
                for(int k = 0; k < rowList.Length; k++) {
                    string[] columnList = rowList[k].Split(ARRAY_DELIMITER.ToCharArray());

                    int thisPlayerID = int.Parse(columnList[0]);

                    PlayerData playerData = Singleton<DataManager>.Instance.GetPlayerData(thisPlayerID);
                    if(playerData == null) {
                        playerData = new PlayerData();
                        playerData.PlayerID = thisPlayerID;
                    }

                    if(Singleton<DataManager>.Instance.GetTopLikedPlayerData(playerData.PlayerID) == null) {
                        Singleton<DataManager>.Instance.TopLikedPlayers.Add(playerData);
                    }

                    playerData.PlayerName = columnList[1];

                    playerData.PlayerLevel = int.Parse(columnList[2]);
                    playerData.PlayerExp = int.Parse(columnList[3]);
                    playerData.SoftCash = int.Parse(columnList[4]);
                    playerData.HardCash = int.Parse(columnList[5]);
                    playerData.Wood = int.Parse(columnList[6]);
                    playerData.Iron = int.Parse(columnList[7]);
                    playerData.Elixir = int.Parse(columnList[8]);

                    if(playerData.MPRanking == 0) {
                        playerData.MPRanking = int.Parse(columnList[9]);
                    }

                    playerData.ShieldEndTime = GameManager.StringToDateTime(columnList[10], false);
                    playerData.TotalPVPBattleWins = int.Parse(columnList[11]);
                    playerData.TotalPVPBattleLoses = int.Parse(columnList[12]);
                    playerData.CastleHeartLevel = int.Parse(columnList[13]);
                    playerData.IsCastleValidated = (int.Parse(columnList[14]) == 1) ? true : false;

                    string incomingValidationTime = columnList[15];
                    playerData.PlayerPartyMembersID = GameManager.ExplodeArray(columnList[16], ARRAY_VALUE_DELIMITER);

                    string[] upgradeList = GameManager.ExplodeArrayAsString(columnList[17], ARRAY_VALUE_DELIMITER);
                    playerData.CurrentPartyMemberUpgrades = new int[upgradeList.Length][];

                    playerData.IsPlayerLoggedIn = (int.Parse(columnList[18]) == 1) ? true : false;

                    if(columnList.Length >= 22) {
                        playerData.Likes = int.Parse(columnList[20]);
                        playerData.IsLiked = (int.Parse(columnList[21]) == 1) ? true : false;
                    }
                    if(columnList.Length >= 23) {
                        playerData.LocalyticsCustomerID = columnList[22];
                    }

                    if(incomingValidationTime != string.Empty && incomingValidationTime != "N/A") {
                        playerData.ValidationTime = GameManager.StringToTimeSpan(columnList[15]);
                    }
                    else {
                        playerData.ValidationTime = new TimeSpan(0, 0, 0);
                    }

                    playerData.MyCastleLayout.playerID = playerData.PlayerID;
                    playerData.MyCastleLayout.isValidated = playerData.IsCastleValidated;
                    playerData.MyCastleLayout.castleHeartLvl = playerData.CastleHeartLevel;
                }
            }
            Singleton<DataManager>.Instance.TopLikedPlayers.Sort((PlayerData p1, PlayerData p2) => (p2.Likes - p1.Likes));
        }
    }


    #endregion

    #region Public Requests

    public PHPRequest SendRequest_GetUTCNow() {
        if(!IsConnected) { return null; }

        return php.Request(PHPHandler.CallName.TimeService_RequestUTCNowTime, PutUTCNow);
    }

    public PHPRequest SendRequest_GetVersionCode() {
        if(!IsConnected) { return null; }

        if(Log.Instance != null) { Log.Instance.Add("Sending Version Code Request.", Log.EntryType.SendMsg); }
        return php.Request(PHPHandler.CallName.AssetService_RequestCSVVersionCode, PutVersionCode);
    }

    public PHPRequest SendRequest_GetAssetVersionCode() {
        if(!IsConnected) { return null; }

        if(Log.Instance != null) { Log.Instance.Add("Sending Asset Version Code Request.", Log.EntryType.SendMsg); }
        return php.Request(PHPHandler.CallName.AssetService_RequestAssetVersionCode, PutAssetVersionCode);
    }

    public PHPRequest SendRequest_CheckLoginNameAvailability(string pLoginName) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Checking Login Name Availability.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.LoginService_RequestLoginNameAvailability, RefreshFromLoginNameCheck);
        req.AddParam("login_name", pLoginName);
        return req;
    }

    public PHPRequest SendRequest_RestoreAccount(string pPlayerName, string pSecretKey) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Attempting to restore account data for: " + pPlayerName, Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserService_ValidateAndGetAllUserData, RefreshFromRestoreAccount);
        req.AddParam("player_name", pPlayerName);
        req.AddParam("uid", pSecretKey);
        return req;
    }

    public PHPRequest SendRequest_NewUserCreation(PlayerData pPlayerData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending New Player Creation Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserService_RequestNewUserCreation, RefreshFromNewUserCreation);
        req.AddParam("player_name", pPlayerData.PlayerName);
        req.AddParam("player_password", pPlayerData.PlayerPassword);
        req.AddParam("last_login_time", GameManager.DateTimeToString(pPlayerData.LastLoginUTC));
        req.AddParam("last_login_bonus", GameManager.DateTimeToString(pPlayerData.LastLoginBonusUTC));
        req.AddParam("consec_days_login", pPlayerData.LoginBonusRank);
        req.AddParam("level", pPlayerData.PlayerLevel);
        req.AddParam("exp", pPlayerData.PlayerExp);
        req.AddParam("energy", pPlayerData.PlayerEnergy);
        req.AddParam("last_energy_regen", GameManager.DateTimeToString(pPlayerData.LastEnergyTickUTC));
        req.AddParam("soft_cash", pPlayerData.SoftCash);
        req.AddParam("hard_cash", pPlayerData.HardCash);
        req.AddParam("wood", pPlayerData.Wood);
        req.AddParam("iron", pPlayerData.Iron);
        req.AddParam("elixir", pPlayerData.Elixir);
        req.AddParam("mp_ranking", pPlayerData.MPRanking);
        req.AddParam("shield_end_time", pPlayerData.ShieldEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
        req.AddParam("total_pvp_wins", pPlayerData.TotalPVPBattleWins);
        req.AddParam("total_pvp_loses", pPlayerData.TotalPVPBattleLoses);
        req.AddParam("castle_heart_lvl", pPlayerData.CastleHeartLevel);
        req.AddParam("is_castle_validated", (pPlayerData.IsCastleValidated) ? 1 : 0);
        req.AddParam("validation_time", GameManager.TimeSpanToString(pPlayerData.ValidationTime));

        req.AddParam("current_chars", GameManager.ImplodeArray(pPlayerData.PlayerPartyMembersID, ARRAY_VALUE_DELIMITER));

        int[][] currentPartyMembersEquipIDs = Singleton<GameManager>.Instance.playerData.MainPlayerPartyMemberEquips;
        string[] tempArr = new string[currentPartyMembersEquipIDs.Length];
        for(int i = 0; i < currentPartyMembersEquipIDs.Length; i++) {
            tempArr[i] = GameManager.ImplodeArray(currentPartyMembersEquipIDs[i], ARRAY_QUANTITY_DELIMITER);
        }
        req.AddParam("current_chars_equips", GameManager.ImplodeArray(tempArr, ARRAY_VALUE_DELIMITER));
        req.AddParam("localytics_customer_id", pPlayerData.LocalyticsCustomerID);

        return req;
    }

    public PHPRequest SendRequest_NewCharacterCreation(int pPlayerID, CharacterData pCharData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending New Character Creation Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserCharacterService_RequestNewCharacterCreation, PutCharacterData);
        req.AddParam("player_id", pPlayerID);
        req.AddParam("char_id", pCharData.id);
        req.AddParam("char_name", pCharData.displayName);
        req.AddParam("char_equips", GameManager.ImplodeArray(pCharData.charEquips, ARRAY_VALUE_DELIMITER));
        req.AddParam("char_level", pCharData.charLevel);
        req.AddParam("char_exp", pCharData.charExp);
        req.AddParam("char_total_kills", pCharData.charTotalKills);
        req.AddParam("char_total_deaths", pCharData.charTotalDeaths);
        req.AddParam("char_total_battles", pCharData.charTotalBattles);
        req.AddParam("char_state", (int)pCharData.charState);
        return req;
    }

    public PHPRequest SendRequest_CollectRotationBadge(int pPlayerID) {
        if(!IsConnected) { return null; }

        PHPRequest req = php.Request(PHPHandler.CallName.UserService_CollectRotationBadge, OnCollectedRotationBadge);
        req.AddParam("player_id", pPlayerID);
        return req;

    }
    private void OnCollectedRotationBadge(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }
        // Parse
        var dict = MiniJSON.Json.Deserialize(pData) as Dictionary<string, object>;
        if((bool)dict["success"]) {
            Singleton<GameManager>.Instance.playerData.CurrentRotationID = Convert.ToInt32((Int64)dict["current_rotation_id"]);
            Singleton<GameManager>.Instance.playerData.MPRanking = Convert.ToInt32((Int64)dict["rank_points"]);
            object dateStr;
            if(dict.TryGetValue("date_next_rotation", out dateStr)) {
                Singleton<GameManager>.Instance.playerData.CurrentRotationEndDate = GameManager.StringToDateTime(dateStr as string, false);
            }
            Singleton<GameManager>.Instance.playerData.IsNewPVPRotation = false;
        }
    }

    public PHPRequest SendRequest_NewPlaceableCreation(PlaceableData pPlaceableData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending New Placeable Creation Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserRoomService_RequestNewPlaceableCreation, RefreshFromNewPlaceableCreation);
        req.AddParam("player_id", pPlaceableData.playerID);
        req.AddParam("object_type", (int)pPlaceableData.objectType);
        req.AddParam("object_id", pPlaceableData.objectID);
        req.AddParam("player_room_id", pPlaceableData.playerRoomID);
        req.AddParam("room_id", pPlaceableData.playerRoomID);
        req.AddParam("publish_tile_id", pPlaceableData.publishTileID);
        req.AddParam("current_tile_id", pPlaceableData.currentTileID);
        req.AddParam("upgrade_lvl", pPlaceableData.upgradeLvl);
        req.AddParam("last_collect_time", pPlaceableData.lastCollectTime);
        req.AddParam("last_upgrade_time", pPlaceableData.lastUpgradeTime);
        req.AddParam("rot_iteration", (int)pPlaceableData.rotIteration);
        req.AddParam("is_validated", (pPlaceableData.isValidated) ? 1 : 0);
        return req;
    }

    public PHPRequest SendRequest_NewRoomCreation(RoomLayoutData pLayoutData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending New RoomLayoutData Creation Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserRoomService_RequestNewRoomCreation, RefreshFromNewRoomCreation);
        req.AddParam("player_id", pLayoutData.playerID);
        req.AddParam("room_id", pLayoutData.roomID);
        req.AddParam("skin_id", (pLayoutData.skinData != null) ? pLayoutData.skinData.id : 1);
        req.AddParam("publish_room_tile_id", pLayoutData.roomTileID);
        req.AddParam("current_room_tile_id", pLayoutData.roomTileID);
        req.AddParam("is_validated", (pLayoutData.isValidated) ? 1 : 0);
        req.AddParam("upgrade_lvl", pLayoutData.upgradeLevel);
        req.AddParam("rot_iteration", (int)pLayoutData.rotIteration);
        return req;
    }

    public PHPRequest SendRequest_NewBattleLogEntry(BattleLogEntry pBattleEntry) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending New Battle Log Entry Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.BattleService_RequestNewBattleLogEntryNew, RefreshFromNewBattleLogEntry);
        req.AddParam("city_id", pBattleEntry.cityID);
        req.AddParam("is_revenge_battle", (pBattleEntry.isRevengeBattle) ? 1 : 0);
        req.AddParam("is_avenge_battle", (pBattleEntry.isAvengeBattle) ? 1 : 0);
        req.AddParam("revenge_battle_id", pBattleEntry.revengeBattleID);
        req.AddParam("avenge_battle_id", pBattleEntry.avengeBattleID);
        req.AddParam("attacker_id", pBattleEntry.attackerID);
        req.AddParam("attacker_name", pBattleEntry.attackerName);
        req.AddParam("defender_id", pBattleEntry.defenderID);
        req.AddParam("defender_name", pBattleEntry.defenderName);
        req.AddParam("winner_id", pBattleEntry.winnerID);
        req.AddParam("softcash_won", pBattleEntry.softCashWon);
        req.AddParam("wood_won", pBattleEntry.woodWon);
        req.AddParam("iron_won", pBattleEntry.ironWon);
        req.AddParam("elixir_won", pBattleEntry.elixirWon);
        req.AddParam("is_cash_split", (pBattleEntry.isCashSplit) ? 1 : 0);
        req.AddParam("reward_available", (pBattleEntry.rewardAvailable) ? 1 : 0);
        req.AddParam("can_revenge", (pBattleEntry.canRevenge) ? 1 : 0);
        req.AddParam("can_avenge", (pBattleEntry.canAvenge) ? 1 : 0);
        req.AddParam("timestamp", pBattleEntry.timeStamp);
        req.AddParam("attacking_chars", GameManager.ImplodeArray(pBattleEntry.attackingChars, ARRAY_VALUE_DELIMITER));
        req.AddParam("defending_chars", GameManager.ImplodeArray(pBattleEntry.defendingChars, ARRAY_VALUE_DELIMITER));
        req.AddParam("rotation_id", Singleton<GameManager>.Instance.playerData.CurrentRotationID);
        req.AddParam("time_taken", pBattleEntry.timeTaken.Ticks / 1000);

        string[] tmpArr = new string[pBattleEntry.attackingCharUpgrades.Length];
        for(int i = 0; i < pBattleEntry.attackingCharUpgrades.Length; i++) {
            tmpArr[i] = GameManager.ImplodeArray(pBattleEntry.attackingCharUpgrades[i], ARRAY_QUANTITY_DELIMITER);
        }
        req.AddParam("attacking_char_upgrades", GameManager.ImplodeArray(tmpArr, ARRAY_VALUE_DELIMITER));
        string[] defendingTmpArr = new string[pBattleEntry.defendingCharUpgrades.Length];
        for(int ab = 0; ab < pBattleEntry.defendingCharUpgrades.Length; ab++) {
            defendingTmpArr[ab] = GameManager.ImplodeArray(pBattleEntry.defendingCharUpgrades[ab], ARRAY_QUANTITY_DELIMITER);
        }
        req.AddParam("defending_char_upgrades", GameManager.ImplodeArray(defendingTmpArr, ARRAY_VALUE_DELIMITER));

        if(pBattleEntry.details != null) {
            string healthString = pBattleEntry.details.HealthsToJSON();
            req.AddParam("details_healths_json", healthString);
        }

        return req;
    }

    public PHPRequest SendRequest_SellPlaceable(PlaceableData pPlaceableData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending Sell Placeable Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserRoomService_RequestSellPlaceable, RefreshFromSellPlaceable);
        req.AddParam("player_id", pPlaceableData.playerID);
        req.AddParam("placeable_id", pPlaceableData.placeableID);
        return req;
    }

    public PHPRequest SendRequest_SellRoom(RoomLayoutData pRoomLayoutData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending Sell Room Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserRoomService_RequestSellRoom, RefreshFromSellRoom);
        req.AddParam("player_id", pRoomLayoutData.playerID);
        req.AddParam("player_room_id", pRoomLayoutData.playerRoomID);
        return req;
    }

    public PHPRequest SendRequest_PurchaseBuilder(int pPlayerID, int pAmount, int pCurrentBuilders) {
        if(!IsConnected) { return null; }

        PHPRequest req = php.Request(PHPHandler.CallName.UserRoomService_PurchaseBuilder, null);
        req.AddParam("player_id", pPlayerID);
        req.AddParam("amount", pAmount);
        req.AddParam("current_builders", pCurrentBuilders);
        return req;
    }

    public PHPRequest SendRequest_AuthorizeLogin(PlayerData pPlayerData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending Login Authorization Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.LoginService_RequestLoginAuth, RefreshFromLoginAuth);
        req.AddParam("player_id", pPlayerData.PlayerID);
        req.AddParam("player_name", pPlayerData.PlayerName);
        req.AddParam("player_password", pPlayerData.PlayerPassword);
        req.AddParam("build_version", string.Join(".", DataManager.BUILD_VERSION));
        req.AddParam("new_session_id", 1);
        return req;
    }

    public PHPRequest SendRequest_GetAllUserData(int pPlayerID) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending User Data Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserService_GetAllUserData, PutAllUserData);
        req.AddParam("player_id", pPlayerID);
        return req;
    }

    public PHPRequest SendRequest_GetAllUserAchievementData(int pPlayerID) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending User Achievement Data Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserService_GetAllUserAchievementData, PutAllUserAchievementData);
        req.AddParam("player_id", pPlayerID);
        return req;
    }

    public PHPRequest SendRequest_GetAllCityStarMasteryData(int pPlayerID) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending User City Star Mastery Data Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserService_GetAllCityStarMasteryData, PutAllCityStarMasteryData);
        req.AddParam("player_id", pPlayerID);
        return req;
    }

    public PHPRequest SendRequest_GetUserOwnedItemData(int pPlayerID) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending Owned Item Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserItemService_GetUserOwnedItemData, PutUserOwnedItemData);
        req.AddParam("player_id", pPlayerID);
        return req;
    }

    public PHPRequest SendRequest_GetCharacterData(int pPlayerID, int pCharID) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending Character Data Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserCharacterService_GetCharacterData, PutCharacterData);
        req.AddParam("player_id", pPlayerID);
        req.AddParam("char_id", pCharID);
        return req;
    }

    public PHPRequest SendRequest_GetAllCharacterData(int pPlayerID) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending All Character Data Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserCharacterService_GetAllCharacterData, PutAllCharacterData);
        req.AddParam("player_id", pPlayerID);
        return req;
    }

    public PHPRequest SendRequest_GetAllPlaceablesData(int pPlayerID) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending All Placeables Data Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserRoomService_GetAllPlaceablesData, PutAllPlaceablesData);
        req.AddParam("player_id", pPlayerID);
        return req;
    }

    public PHPRequest SendRequest_GetAllRoomsData(int pPlayerID) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending All Rooms Data Request.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserRoomService_GetAllRoomsData, PutAllRoomsData);
        req.AddParam("player_id", pPlayerID);
        return req;
    }

    public PHPRequest SendRequest_GetMatchingOpponentData(PlayerData pPlayerData, string pAttackerIDList, int pAttackerAmount) {
        UnityEngine.Debug.LogError("Deprecated");
        return null;
    }

    public PHPRequest SendRequest_GetRevengeOpponentBattleLogs(int pPlayerID, string pLastLoginTime) {
        if(!IsConnected) { return null; }

        PHPRequest req = php.Request(PHPHandler.CallName.BattleService_GetRevengeBattleLogs, PutRevengeBattleLogs);
        req.AddParam("player_id", pPlayerID);
        req.AddParam("last_login_time", pLastLoginTime);
        req.AddParam("is_new", 1);
        return req;
    }

    public PHPRequest SendRequest_GetBattleLogDetails(BattleLogEntry pBattleLog) {
        PHPRequest req = php.Request(PHPHandler.CallName.BattleService_GetBattleLogDetails, (data) => {
            if(!CheckIncomingData(data)) {
                return;
            }
            if(pBattleLog.details == null) {
                pBattleLog.details = new BattleLogDetails();
            }
            var dict = MiniJSON.Json.Deserialize(data) as Dictionary<string, object>;
            pBattleLog.details.LoadHealthsFromJSON(dict["healths_json"] as string);
        });
        req.AddParam("player_id", pBattleLog.defenderID);
        req.AddParam("battle_log_id", pBattleLog.entryID);
        req.AddParam("details_id", pBattleLog.detailsID);
        return req;
    }

    public PHPRequest SendRequest_GetNextMatchingOpponentData(PlayerData pPlayerData) {
        if(!IsConnected) { return null; }

        PHPRequest req = php.Request(PHPHandler.CallName.OpponentService_GetNextMatchingOppenentData, PutMatchingOpponentData);
        req.AddParam("player_id", pPlayerData.PlayerID);
        req.AddParam("castle_heart_lvl", pPlayerData.CastleHeartLevel);
        return req;
    }

    public PHPRequest SendRequest_GetTopPlayers(int pPlayerID, int pBadgeID = 0) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending Request for Top Players", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.OpponentService_GetTopRankedPlayersNew, PutTopPlayers);
        req.AddParam("player_id", pPlayerID);
        req.AddParam("badge_id", pBadgeID);
        return req;
    }

    public PHPRequest SendRequest_GetTopLikedCastles(int pPlayerID) {
        if(!IsConnected) { return null; }

        PHPRequest req = php.Request(PHPHandler.CallName.OpponentService_GetTopLikedCastles, PutTopLikedPlayers);
        req.AddParam("player_id", pPlayerID);
        return req;
    }

    public PHPRequest SendRequest_CastleModified() {
        if(!IsConnected) { return null; }

        PHPRequest req = php.Request(PHPHandler.CallName.UserService_CastleModified, null);
        req.AddParam("player_id", Singleton<GameManager>.Instance.playerData.PlayerID);
        req.AddParam("date_castle_modified", Singleton<GameManager>.Instance.playerData.dateCastleModified.ToString("yyyy-MM-dd HH:mm:ss"));
        return req;
    }

    public PHPRequest SendRequest_PutAllUserData(PlayerData pPlayerData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending All User Data.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserService_PutAllUserData, RefreshFromGenericPutRequest);
        req.AddParam("player_id", pPlayerData.PlayerID);
        req.AddParam("player_name", pPlayerData.PlayerName);
        req.AddParam("player_password", pPlayerData.PlayerPassword);
        req.AddParam("is_logged_in", (pPlayerData.IsPlayerLoggedIn) ? 1 : 0);
        req.AddParam("last_login_time", GameManager.DateTimeToString(pPlayerData.LastLoginUTC));
        req.AddParam("last_login_bonus_time", GameManager.DateTimeToString(pPlayerData.LastLoginBonusUTC));
        req.AddParam("consec_days_login", pPlayerData.LoginBonusRank);
        req.AddParam("level", pPlayerData.PlayerLevel);
        req.AddParam("exp", pPlayerData.PlayerExp);
        req.AddParam("energy", pPlayerData.PlayerEnergy);
        req.AddParam("last_energy_regen", GameManager.DateTimeToString(pPlayerData.LastEnergyTickUTC));
        req.AddParam("soft_cash", pPlayerData.SoftCash);
        req.AddParam("hard_cash", pPlayerData.HardCash);
        req.AddParam("wood", pPlayerData.Wood);
        req.AddParam("iron", pPlayerData.Iron);
        req.AddParam("elixir", pPlayerData.Elixir);
        req.AddParam("mp_ranking", pPlayerData.MPRanking);
        req.AddParam("shield_end_time", pPlayerData.ShieldEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
        req.AddParam("total_pvp_wins", pPlayerData.TotalPVPBattleWins);
        req.AddParam("total_pvp_loses", pPlayerData.TotalPVPBattleLoses);
        req.AddParam("castle_heart_lvl", pPlayerData.CastleHeartLevel);
        req.AddParam("is_castle_validated", (pPlayerData.IsCastleValidated) ? 1 : 0);
        req.AddParam("validation_time", GameManager.TimeSpanToString(pPlayerData.ValidationTime));
        req.AddParam("current_chars", GameManager.ImplodeArray(pPlayerData.PlayerPartyMembersID, ARRAY_VALUE_DELIMITER));

        int[][] currentPartyMembersEquipIDs = Singleton<GameManager>.Instance.playerData.MainPlayerPartyMemberEquips;
        string[] tempArr = new string[currentPartyMembersEquipIDs.Length];
        for(int i = 0; i < currentPartyMembersEquipIDs.Length; i++) {
            tempArr[i] = GameManager.ImplodeArray(currentPartyMembersEquipIDs[i], ARRAY_QUANTITY_DELIMITER);
        }
        req.AddParam("current_chars_equips", GameManager.ImplodeArray(tempArr, ARRAY_VALUE_DELIMITER));
        req.AddParam("localytics_customer_id", pPlayerData.LocalyticsCustomerID);

        return req;
    }

    public PHPRequest SendRequest_PutAllUserAchievementData(PlayerData pPlayerData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending All User Achievement Data.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserService_PutAllUserAchievementData, RefreshFromGenericPutRequest);
        req.AddParam("player_id", pPlayerData.PlayerID);
        req.AddParam("player_name", pPlayerData.PlayerName);
        req.AddParam("player_password", pPlayerData.PlayerPassword);
        req.AddParam("gems_earned", 0);
        req.AddParam("gold_earned", 0);
        req.AddParam("wood_earned", 0);
        req.AddParam("iron_earned", 0);
        req.AddParam("elixir_earned", 0);
        req.AddParam("gems_spent", 0);
        req.AddParam("gold_spent", 0);
        req.AddParam("wood_spent", 0);
        req.AddParam("iron_spent", 0);
        req.AddParam("elixir_spent", 0);
        req.AddParam("defenses_bought", 0);
        req.AddParam("monsters_bought", 0);
        req.AddParam("revgens_bought", 0);
        req.AddParam("rooms_bought", 0);
        req.AddParam("heroes_hired", 0);
        req.AddParam("sp_lvls_unlocked", 0);
        req.AddParam("monsters_killed", 0);
        req.AddParam("flawless_battles", 0);
        req.AddParam("pvp_battle_wins", 0);
        req.AddParam("achievements_completed", GameManager.ImplodeArray(pPlayerData.AchievementsStatus, ARRAY_VALUE_DELIMITER));
        return req;
    }

    public PHPRequest SendRequest_PutAllCityStarMasteryData(PlayerData pPlayerData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending All User City Star Mastery Data.", Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserService_PutAllCityStarMasteryData, RefreshFromGenericPutRequest);
        req.AddParam("player_id", pPlayerData.PlayerID);
        req.AddParam("player_name", pPlayerData.PlayerName);
        req.AddParam("player_password", pPlayerData.PlayerPassword);
        req.AddParam("city_star_mastery_bit_list", GameManager.ImplodeArray(pPlayerData.CityStarMasteryBitList, ARRAY_VALUE_DELIMITER));
        return req;
    }

    public PHPRequest SendRequest_PutUserOwnedItemData(int pPlayerID) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending Player Owned Item Data: " + pPlayerID, Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserItemService_PutUserOwnedItemData, RefreshFromGenericPutRequest);
        req.AddParam("player_id", pPlayerID);
        req.AddParam("weapons_owned", idsAndUpgradeLvlsToString(InventoryManager.Instance.WeaponsOwnedIDsAndUpgradeLvls));
        req.AddParam("armour_heads_owned", idsAndUpgradeLvlsToString(InventoryManager.Instance.HeadArmoursOwnedIDsAndUpgradeLvls));
        req.AddParam("armour_tops_owned", idsAndUpgradeLvlsToString(InventoryManager.Instance.TopArmoursOwnedIDsAndUpgradeLvls));
        req.AddParam("armour_bottoms_owned", idsAndUpgradeLvlsToString(InventoryManager.Instance.BottomArmoursOwnedIDsAndUpgradeLvls));
        req.AddParam("pets_owned", idsAndUpgradeLvlsToString(InventoryManager.Instance.PetsOwnedIDsAndUpgradeLvls));
        // Room Skins
        req.AddParam("room_skins_owned", GameManager.ImplodeArray(Singleton<GameManager>.Instance.playerData.RoomSkinsOwned.ToArray(), ARRAY_VALUE_DELIMITER));
        return req;
    }

    public string idsAndUpgradeLvlsToString(int[][] idsAndUpgradeLvls) {
        string[] temp = new string[idsAndUpgradeLvls.Length];
        for(int i = 0; i < temp.Length; i++) {
            temp[i] = GameManager.ImplodeArray(idsAndUpgradeLvls[i], ARRAY_QUANTITY_DELIMITER);
        }
        return GameManager.ImplodeArray(temp, ARRAY_VALUE_DELIMITER);
    }

    public PHPRequest SendRequest_PutCharacterData(int pPlayerID, CharacterData pCharData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending Player Charcter Data: " + pCharData.id, Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserCharacterService_PutCharacterData, RefreshFromGenericPutRequest);
        req.AddParam("player_id", pPlayerID);
        req.AddParam("char_id", pCharData.id);
        req.AddParam("char_equips", GameManager.ImplodeArray(pCharData.charEquips, ARRAY_VALUE_DELIMITER));
        req.AddParam("char_level", pCharData.charLevel);
        req.AddParam("char_exp", pCharData.charExp);
        req.AddParam("char_total_kills", pCharData.charTotalKills);
        req.AddParam("char_total_deaths", pCharData.charTotalDeaths);
        req.AddParam("char_total_battles", pCharData.charTotalBattles);
        req.AddParam("char_state", (int)pCharData.charState);
        return req;
    }

    public PHPRequest SendRequest_PutPlaceableData(PlaceableData pPlaceableData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending Player Placeable Data: " + pPlaceableData.placeableID, Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserRoomService_PutPlaceableData, RefreshFromGenericPutRequest);
        req.AddParam("player_id", pPlaceableData.playerID);
        req.AddParam("placeable_id", pPlaceableData.placeableID);
        req.AddParam("object_type", (int)pPlaceableData.objectType);
        req.AddParam("object_id", pPlaceableData.objectID);
        req.AddParam("player_room_id", pPlaceableData.playerRoomID);
        req.AddParam("room_id", pPlaceableData.playerRoomID);
        req.AddParam("publish_tile_id", pPlaceableData.publishTileID);
        req.AddParam("current_tile_id", pPlaceableData.currentTileID);
        req.AddParam("upgrade_lvl", pPlaceableData.upgradeLvl);
        req.AddParam("last_collect_time", pPlaceableData.lastCollectTime);
        req.AddParam("last_upgrade_time", pPlaceableData.lastUpgradeTime);
        req.AddParam("rot_iteration", (int)pPlaceableData.rotIteration);
        req.AddParam("repair_start_time", pPlaceableData.repairStartTime.ToString("yyyy-MM-dd HH:mm:ss"));
        req.AddParam("is_validated", (pPlaceableData.isValidated) ? 1 : 0);
        return req;
    }

    public PHPRequest SendRequest_PutRoomData(RoomLayoutData pRoomData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending Player Room Data: " + pRoomData.roomID, Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.UserRoomService_PutRoomData, RefreshFromGenericPutRequest);
        req.AddParam("id", pRoomData.playerRoomID);
        req.AddParam("player_id", pRoomData.playerID);
        req.AddParam("skin_id", pRoomData.skinData.id);
        req.AddParam("publish_room_tile_id", pRoomData.roomTileID);
        req.AddParam("current_room_tile_id", pRoomData.roomTileID);
        req.AddParam("is_validated", (pRoomData.isValidated) ? 1 : 0);
        req.AddParam("upgrade_lvl", pRoomData.upgradeLevel);
        req.AddParam("rot_iteration", (int)pRoomData.rotIteration);
        return req;
    }

    public PHPRequest SendRequest_PutCityData(int pPlayerID, CityData pCityData) {
        if(!IsConnected) { return null; }

        Log.Instance.Add("Sending City Data: " + pCityData.cityID.ToString(), Log.EntryType.SendMsg);
        PHPRequest req = php.Request(PHPHandler.CallName.CityService_PutCityData, RefreshFromGenericPutRequest);
        req.AddParam("player_id", pPlayerID);
        req.AddParam("city_id", pCityData.cityID);
        req.AddParam("mastery_lvl", pCityData.masteryLvl);
        req.AddParam("upgrade_lvl", pCityData.upgradeLvl);
        req.AddParam("is_under_attack", pCityData.isUnderAttack);
        req.AddParam("last_solo_win_time", pCityData.lastSoloWinTime);
        req.AddParam("last_attack_time", pCityData.lastAttackTime);
        req.AddParam("last_defend_time", pCityData.lastDefendTime);
        req.AddParam("last_pvp_claim_time", pCityData.lastPVPClaimTime);
        return req;
    }

    public PHPRequest SendRequest_LikeCastle(int pPlayerID, int pLikedPlayerID) {
        if(!IsConnected) { return null; }

        PHPRequest req = php.Request(PHPHandler.CallName.OpponentService_LikeCastle, RefreshFromGenericPutRequest);
        req.AddParam("player_id", pPlayerID);
        req.AddParam("liked_player_id", pLikedPlayerID);
        return req;
    }

    public PHPRequest SendRequest_IsNewRotation(int pPlayerID) {
        if(!IsConnected) { return null; }

        PHPRequest req = php.Request(PHPHandler.CallName.OpponentService_IsNewRotation, OnRefreshFromNewRotationCheck);
        req.AddParam("player_id", pPlayerID);
        return req;
    }
    private void OnRefreshFromNewRotationCheck(string pData) {
        if(!CheckIncomingData(pData)) {
            return;
        }
        // Parse
        var dict = MiniJSON.Json.Deserialize(pData) as Dictionary<string, object>;
        Singleton<GameManager>.Instance.playerData.IsNewPVPRotation = (bool)dict["is_new_rotation"];
        object dateStr;
        if(dict.TryGetValue("date_next_rotation", out dateStr)) {
            Singleton<GameManager>.Instance.playerData.CurrentRotationEndDate = GameManager.StringToDateTime(dateStr as string, false);
        }
    }

    public PHPRequest SendRequest_ValidateAndProcessTransaction(int pPlayerID, string pProductID, string pTransactionID, string pReceipt, int pQuantity) {
        if(!IsConnected) { return null; }

        PHPRequest req = php.Request(PHPHandler.CallName.TransactionService_ValidateAndProcessTransaction, RefreshFromValidateTransaction);
        req.AddParam("player_id", pPlayerID);
        req.AddParam("product_id", pProductID);
        req.AddParam("transaction_id", pTransactionID);
        req.AddParam("receipt", pReceipt);
        req.AddParam("quantity", pQuantity);
        return req;
    }

    public PHPRequest SendRequest_RevengeBattleLog(int pPlayerID, BattleLogEntry pRevengBattleLog) {
        if(!IsConnected) { return null; }

        PHPRequest req = php.Request(PHPHandler.CallName.BattleService_RevengeBattleLog, RefreshFromGenericPutRequest);
        req.AddParam("player_id", pPlayerID);
        req.AddParam("battle_log_id", pRevengBattleLog.entryID);
        return req;
    }

    public PHPRequest SendRequest_PurchaseShield(int pPlayerID, ShieldData pShieldData) {
        if(!IsConnected) { return null; }

        PHPRequest req = php.Request(PHPHandler.CallName.BattleService_PurchaseShield, null);
        req.AddParam("player_id", pPlayerID);
        req.AddParam("shield_id", pShieldData.shieldID);
        req.AddParam("resource_cost_type", (int)pShieldData.resourceCostType);
        req.AddParam("resource_cost_value", pShieldData.resourceCostValue);
        req.AddParam("duration_hours", (double)pShieldData.durationHours);
        return req;
    }

    public PHPRequest SendRequest_LoadBadgeData(PHPHandler.Callback pLoadBadgesCallback) {
        PHPRequest req = php.Request(PHPHandler.CallName.StaticService_LoadBadges, pLoadBadgesCallback);
        return req;
    }

    public PHPRequest SendRequest_PutLayoutXMLDoc(int pNPCCastleLayoutID, string pPassword, string pXMLText) {
        if(!IsConnected) { return null; }

        Debug.Log("Sending XML Castle Layout Data for ID: ");
        PHPRequest req = php.Request(PHPHandler.CallName.CastleLayoutService_PutXMLCastleLayout, RefreshFromXmlLayoutRequest);
        byte[] pBytes = System.Text.Encoding.UTF8.GetBytes(pXMLText);
        req.AddParam("dev_pword", pPassword);
        req.AddParam("layout_id", pNPCCastleLayoutID);
        req.AddParam("layout_file", "layout_file");
        req.SetBinaryFile("layout_file", pBytes, "XMLCastleLayout_" + pNPCCastleLayoutID.ToString() + ".xml", "text/xml");
        return req;
    }

    public void RefreshFromXmlLayoutRequest(string pData)
    {
        if (!CheckIncomingData(pData))
        {
                return;
        }

        string[] incomingArr = pData.Split(ARRAY_DELIMITER.ToCharArray());
        int incomingConnectID = -1;

        if (incomingArr[0].ToString() == "N/A")
        {
                Log.Instance.Add("Couldn't find Data for User.", Log.EntryType.Warning);
                return;
        }

        if (incomingArr[0] == string.Empty)
        {
                Log.Instance.Add("Error reading from stream. ");
                errorReadingStream = true;
                return;
        }
        else
        {
                try
                {
                        incomingConnectID = int.Parse(incomingArr[0]);
                }
                catch (UnityException ex)
                {
                        Log.Instance.Add("Error reading from stream: " + ex.ToString());
                        Debug.Log("Error reading from stream: " + ex.ToString());
                        errorReadingStream = true;
                        return;
                }
        }

        // if the request id matches an active id in the request list
        if (IsConnectIDActive(incomingConnectID))
        {
                string tmpSaveName = incomingArr[1];
                bool tmpPasswordResult = (int.Parse(incomingArr[2]) == 1) ? true : false;
                bool tmpSaveResult = (int.Parse(incomingArr[3]) == 1) ? true : false;
                Debug.Log("Password is: " + tmpPasswordResult);
                AlertText.Show("Save " + ((tmpSaveResult) ? "was successful!" : "failed"), 3f);
        }
        Debug.Log("Refresh from Put-Data-Request.");
    }

    //TEST FUNCTIONS!
    public void TestDisconnect() {
        php.TestDisconnect();
    }

    public void DisconnectFromTimeout() {
        php.DisconnectFromTimeout();
    }

    #endregion
}
