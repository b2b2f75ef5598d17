// Stands in for the game's PHP web server: the calls of MultiCallHandler.php, answered from state kept in memory,
// in the formats that PHPConnectManager parses (';' fields, '*~*' before a table, '~' between rows).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace GameServer
{
    // A stored row: wire field name -> value; a field never set reads as empty.
    internal class Rec : Dictionary<string, string>
    {
        public Rec() { }
        public Rec(IDictionary<string, string> pValues) : base(pValues) { }
        public new string this[string pKey]
        {
            get { string v; return TryGetValue(pKey, out v) ? v : string.Empty; }
            set { base[pKey] = value; }
        }
    }

    internal class Calls
    {
        private const string U_ROW = "player_id,is_logged_in,last_login_time,last_login_bonus_time,consec_days_login,level,exp,energy,last_energy_regen,soft_cash,hard_cash,wood,iron,elixir,mp_ranking,shield_end_time,total_pvp_wins,total_pvp_loses,castle_heart_lvl,is_castle_validated,validation_time,current_chars,current_chars_equips,current_rotation_id,-,likes,uid,player_name,localytics_customer_id,is_new_rotation,builder_count,date_next_rotation,date_castle_modified";
        private const string N_ROW = "player_id,last_login_time,last_login_bonus_time,consec_days_login,level,exp,energy,last_energy_regen,soft_cash,hard_cash,wood,iron,elixir,mp_ranking,shield_end_time,total_pvp_wins,total_pvp_loses,castle_heart_lvl,is_castle_validated,validation_time,current_chars,current_chars_equips,uid,current_rotation_id,builder_count,date_next_rotation,date_castle_modified";
        private const string O_ROW = "player_id,player_name,level,exp,soft_cash,hard_cash,wood,iron,elixir,mp_ranking,shield_end_time,total_pvp_wins,total_pvp_loses,castle_heart_lvl,is_castle_validated,validation_time,current_chars,current_chars_equips,is_logged_in,-,likes,is_liked,localytics_customer_id";
        private const string C_ROW = "char_id,char_name,char_equips,char_level,char_exp,char_total_kills,char_total_deaths,char_total_battles,char_state";
        private const string R_ROW = "player_room_id,room_id,skin_id,publish_room_tile_id,current_room_tile_id,is_validated,upgrade_lvl,rot_iteration";
        private const string P_ROW = "placeable_id,object_type,object_id,player_room_id,room_id,publish_tile_id,current_tile_id,upgrade_lvl,last_collect_time,last_upgrade_time,rot_iteration,repair_start_time,is_validated";
        private const string NEW_P_ROW = "player_id,placeable_id,object_type,object_id,player_room_id,player_room_id,publish_tile_id,current_tile_id,upgrade_lvl,last_collect_time,rot_iteration,last_upgrade_time,repair_start_time,is_validated";
        private const string B_ROW = "entry_id,city_id,is_revenge_battle,is_avenge_battle,revenge_battle_id,avenge_battle_id,attacker_id,attacker_name,defender_id,defender_name,winner_id,softcash_won,wood_won,iron_won,elixir_won,is_cash_split,reward_available,can_revenge,can_avenge,timestamp,attacking_chars,defending_chars,attacking_char_upgrades,defending_char_upgrades";
        private const string COUNTERS = "gems_earned,gold_earned,wood_earned,iron_earned,elixir_earned,gems_spent,gold_spent,wood_spent,iron_spent,elixir_spent,defenses_bought,monsters_bought,revgens_bought,rooms_bought,heroes_hired,sp_lvls_unlocked,monsters_killed,flawless_battles,pvp_battle_wins";
        private const string ITEMS = "weapons_owned,armour_heads_owned,armour_tops_owned,armour_bottoms_owned,pets_owned,room_skins_owned";
        private const string HEAD = "*~*", ROWS = "~", DATE = "yyyy-MM-dd HH:mm:ss";
        private const int TOP_PLAYERS = 50, FIRST_TEMP_ID = 1000000000;
        // A new player's star list holds one entry per city the client counts (PlayerData.MAX_CITY_COUNT), none unlocked:
        // its star total reads the entry after the last unlocked city.
        private const int CITY_COUNT = 100;
        private static readonly TimeSpan LOGGED_IN_WINDOW = TimeSpan.FromMinutes(3), ROTATION_LENGTH = TimeSpan.FromDays(7);
        // Badges: id, sprite name, display name, minimum and maximum rank points.
        private static readonly string[][] BADGES = {
            new[] { "1", "Badge_Bronze", "Bronze", "0", "999" }, new[] { "2", "Badge_Silver", "Silver", "1000", "1999" },
            new[] { "3", "Badge_Gold", "Gold", "2000", "2999" }, new[] { "4", "Badge_Platinum", "Platinum", "3000", "3999" },
            new[] { "5", "Badge_Diamond", "Diamond", "4000", "2147483647" } };

        private readonly Server _server;
        private readonly object _lock = new object();
        private readonly Dictionary<string, Func<Request, string>> _handlers;
        private readonly Dictionary<string, int> _lastIds = new Dictionary<string, int>();
        private readonly List<Rec> _users = new List<Rec>(), _chars = new List<Rec>(), _rooms = new List<Rec>(), _placeables = new List<Rec>(), _logs = new List<Rec>(), _cities = new List<Rec>();
        private readonly Dictionary<string, int> _tempIds = new Dictionary<string, int>();
        private readonly HashSet<string> _likes = new HashSet<string>(), _transactions = new HashSet<string>();
        private readonly Dictionary<string, byte[]> _layouts = new Dictionary<string, byte[]>();
        private int _rotationId = 1;
        private DateTime _rotationEnd = DateTime.UtcNow.Date.AddDays(7 - (int)DateTime.UtcNow.DayOfWeek);

        public Calls(Server pServer)
        {
            _server = pServer;
            _handlers = new Dictionary<string, Func<Request, string>> {
                ["ConnectionService_Connect"] = r => "Success",
                ["ConnectionService_Ping"] = r => { Rec u = User(r); if (u != null) u["_last_seen"] = Now(); return "Success"; },
                ["TimeService_RequestUTCNowTime"] = r => F(r["connect_id"], Now()),
                ["AssetService_RequestCSVVersionCode"] = r => F(r["connect_id"], CSVVersions()),
                ["AssetService_RequestAssetVersionCode"] = r => F(r["connect_id"], AssetVersions()),
                ["LoginService_RequestLoginNameAvailability"] = r => F(r["connect_id"], r["login_name"], ByName(r["login_name"]) != null ? 1 : 0),
                ["LoginService_RequestLoginAuth"] = LoginAuth,
                ["UserService_RequestNewUserCreation"] = NewUser,
                ["UserService_ValidateAndGetAllUserData"] = r => {
                    Rec u = ByName(r["player_name"]);
                    return u != null && string.Equals(u["uid"], r["uid"], StringComparison.OrdinalIgnoreCase) ? F(r["connect_id"], Cols(U_ROW, Fresh(u))) : F(r["connect_id"], "RecoverCheckFailed");
                },
                ["UserService_GetAllUserData"] = r => User(r) == null ? "N/A" : F(r["connect_id"], Cols(U_ROW, Fresh(User(r)))),
                ["UserService_PutAllUserData"] = r => Put(r, User(r), r.Params.Keys.Where(k => k != "is_logged_in" && k != "player_password")),
                ["UserService_GetAllUserAchievementData"] = r => User(r) == null ? "N/A" : F(r["connect_id"], r["player_id"], Cols(COUNTERS + ",achievements_completed", User(r))),
                ["UserService_PutAllUserAchievementData"] = r => Put(r, User(r), Names(COUNTERS).Where(k => r[k] != "0").Append("achievements_completed")),
                ["UserService_GetAllCityStarMasteryData"] = r => User(r) == null ? "N/A" : F(r["connect_id"], r["player_id"], User(r)["city_star_mastery_bit_list"]),
                ["UserService_PutAllCityStarMasteryData"] = r => Put(r, User(r), new[] { "city_star_mastery_bit_list" }),
                ["UserService_CollectRotationBadge"] = CollectRotationBadge,
                ["UserService_CastleModified"] = r => Put(r, User(r), new[] { "date_castle_modified" }),
                ["UserCharacterService_RequestNewCharacterCreation"] = r => { PutCharacter(r); return F(r["connect_id"], r["player_id"], Cols(C_ROW, Character(r))); },
                ["UserCharacterService_GetCharacterData"] = r => Character(r) == null ? "N/A" : F(r["connect_id"], r["player_id"], Cols(C_ROW, Character(r))),
                ["UserCharacterService_GetAllCharacterData"] = r => {
                    List<Rec> own = _chars.Where(c => c["player_id"] == r["player_id"]).ToList();
                    return own.Count == 0 ? "N/A" : Table(r, own.Select(c => Cols(C_ROW, c)));
                },
                ["UserCharacterService_PutCharacterData"] = r => { PutCharacter(r); return F(r["connect_id"], r["player_id"]); },
                ["UserItemService_GetUserOwnedItemData"] = r => User(r) == null ? "N/A" : F(r["connect_id"], r["player_id"], Cols(ITEMS, User(r))),
                ["UserItemService_PutUserOwnedItemData"] = r => Put(r, User(r), Names(ITEMS)),
                ["UserRoomService_RequestNewRoomCreation"] = NewRoom,
                ["UserRoomService_RequestNewPlaceableCreation"] = NewPlaceable,
                ["UserRoomService_RequestSellPlaceable"] = r => {
                    Rec p = Placeable(r, "placeable_id");
                    if (p != null) _placeables.Remove(p);
                    return F(r["connect_id"], r["player_id"], p != null ? p["placeable_id"] : r["placeable_id"]);
                },
                ["UserRoomService_RequestSellRoom"] = r => {
                    Rec room = Room(r, "player_room_id");
                    if (room != null) { _rooms.Remove(room); _placeables.RemoveAll(p => p["player_room_id"] == room["player_room_id"]); }
                    return F(r["connect_id"], r["player_id"], room != null ? room["player_room_id"] : r["player_room_id"]);
                },
                ["UserRoomService_PurchaseBuilder"] = r => {
                    if (User(r) != null) User(r)["builder_count"] = (r.Int("current_builders") + r.Int("amount")).ToString();
                    return F(r["connect_id"], r["player_id"]);
                },
                ["UserRoomService_GetAllRoomsData"] = r => OwnTable(r, _rooms, R_ROW),
                ["UserRoomService_GetAllPlaceablesData"] = r => OwnTable(r, _placeables, P_ROW),
                ["UserRoomService_PutPlaceableData"] = PutPlaceable,
                ["UserRoomService_PutRoomData"] = r => Put(r, Room(r, "id"), new[] { "skin_id", "publish_room_tile_id", "current_room_tile_id", "is_validated", "upgrade_lvl", "rot_iteration" }),
                ["CityService_PutCityData"] = r => {
                    Rec city = _cities.Find(c => c["player_id"] == r["player_id"] && c["city_id"] == r["city_id"]);
                    if (city == null) _cities.Add(city = new Rec());
                    foreach (KeyValuePair<string, string> p in r.Params) city[p.Key] = p.Value;
                    return F(r["connect_id"], r["player_id"]);
                },
                ["OpponentService_GetNextMatchingOppenentData"] = NextOpponent,
                ["OpponentService_GetTopRankedPlayersNew"] = r => {
                    int[] badge = Badge(r.Int("badge_id"));
                    IEnumerable<Rec> top = _users.Where(u => badge == null || (Int(u, "mp_ranking") >= badge[0] && Int(u, "mp_ranking") <= badge[1]));
                    return Table(r, top.OrderByDescending(u => Int(u, "mp_ranking")).Take(TOP_PLAYERS).Select(u => OpponentRow(u, r)), r.Int("badge_id").ToString());
                },
                ["OpponentService_GetTopLikedCastles"] = r => Table(r, _users.OrderByDescending(u => Int(u, "likes")).Take(TOP_PLAYERS).Select(u => OpponentRow(u, r))),
                ["OpponentService_LikeCastle"] = r => {
                    Rec liked = _users.Find(u => u["player_id"] == r["liked_player_id"]);
                    if (liked != null && _likes.Add(r["player_id"] + ":" + r["liked_player_id"])) liked["likes"] = (Int(liked, "likes") + 1).ToString();
                    return F(r["connect_id"], r["player_id"]);
                },
                ["OpponentService_IsNewRotation"] = r => Json(new Dictionary<string, object> { ["is_new_rotation"] = User(r) != null && Fresh(User(r))["is_new_rotation"] == "1", ["date_next_rotation"] = RotationEnd() }),
                ["BattleService_RequestNewBattleLogEntryNew"] = NewBattleLog,
                ["BattleService_GetRevengeBattleLogs"] = RevengeBattleLogs,
                ["BattleService_GetBattleLogDetails"] = r => {
                    Rec log = _logs.Find(l => l["entry_id"] == r["battle_log_id"]) ?? _logs.Find(l => r.Int("details_id") > 0 && l["details_id"] == r["details_id"]);
                    string healths = log != null && log.ContainsKey("details_healths_json") ? log["details_healths_json"] : "{\"heart\":" + int.MaxValue + ",\"items\":{}}";
                    return Json(new Dictionary<string, object> { ["healths_json"] = healths });
                },
                ["BattleService_RevengeBattleLog"] = r => {
                    Rec log = _logs.Find(l => l["entry_id"] == r["battle_log_id"]);
                    if (log != null) log["can_revenge"] = "0";
                    return F(r["connect_id"], r["player_id"]);
                },
                ["BattleService_PurchaseShield"] = r => {
                    Rec u = User(r);
                    if (u == null) return "N/A";
                    string paidWith = new[] { "soft_cash", "hard_cash", "wood", "iron", "elixir" }[r.Int("resource_cost_type")];	// ResourceType's order
                    u[paidWith] = (Int(u, paidWith) - (int)double.Parse(r["resource_cost_value"], CultureInfo.InvariantCulture)).ToString();
                    DateTime from = new[] { DateTime.UtcNow, ParseDate(u["shield_end_time"]) }.Max();
                    u["shield_end_time"] = from.AddHours(double.Parse(r["duration_hours"], CultureInfo.InvariantCulture)).ToString(DATE, CultureInfo.InvariantCulture);
                    return F(r["connect_id"], r["player_id"]);
                },
                ["TransactionService_ValidateAndProcessTransaction"] = r => F(r["connect_id"], r["player_id"], r["product_id"],
                    _transactions.Add(r["transaction_id"]) ? "TransactionSuccessful" : "TransactionDuplicate", 1),
                ["StaticService_LoadBadges"] = r => Json(BADGES.Select(b => new Dictionary<string, object> {
                    ["id"] = b[0], ["sprite_name"] = b[1], ["display_name"] = b[2], ["min_score"] = b[3], ["max_score"] = b[4] }).ToList()),
                ["CastleLayoutService_PutXMLCastleLayout"] = r => {
                    string name = "XMLCastleLayout_" + r.Int("layout_id") + ".xml";
                    bool passwordOk = string.IsNullOrEmpty(_server.DevPassword) || r["dev_pword"] == _server.DevPassword;
                    byte[] file = null;
                    bool saved = passwordOk && r.Files.TryGetValue(r["layout_file"], out file);
                    if (saved) _layouts[name] = file;
                    return F(r["connect_id"], name, passwordOk ? 1 : 0, saved ? 1 : 0);
                },
            };
        }

        public string Answer(Request pRequest)
        {
            foreach (string key in pRequest.Params.Keys.ToList())
                if (key != "details_healths_json") pRequest.Params[key] = Regex.Replace(pRequest.Params[key], "[;~*]", string.Empty);
            Func<Request, string> handler;
            lock (_lock)
            {
                if (_handlers.TryGetValue(pRequest["class_name"] + "_" + pRequest["method_name"], out handler)) return handler(pRequest);
            }
            Console.Error.WriteLine("GameServer: unknown call " + pRequest["class_name"] + "_" + pRequest["method_name"]);
            return "N/A";
        }

        public byte[] UploadedLayout(string pName)
        {
            lock (_lock) { byte[] file; return _layouts.TryGetValue(pName, out file) ? file : null; }
        }

        // --- Users ---

        private string LoginAuth(Request r)
        {
            Rec u = User(r);
            if (u == null || u["player_password"] != r["player_password"]) return F(r["connect_id"], r["player_id"], "False");
            u["session_id"] = Guid.NewGuid().ToString("N");
            u["build_version"] = r["build_version"];
            u["_last_seen"] = Now();
            // the user's row keeps the previous login's time (the creation's before the first login); this one is kept for the next
            if (u["_login_time"] != string.Empty) u["last_login_time"] = u["_login_time"];
            u["_login_time"] = Now();
            return F(r["connect_id"], r["player_id"], "True", u["session_id"]);
        }

        private string NewUser(Request r)
        {
            if (r["player_name"] != string.Empty && ByName(r["player_name"]) != null) return "N/A";
            Rec u = new Rec(r.Params);
            foreach (string k in new[] { "connect_id", "class_name", "method_name", "last_login_bonus" }) u.Remove(k);
            u["player_id"] = NextId("users").ToString();
            u["last_login_bonus_time"] = r["last_login_bonus"];
            u["uid"] = Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
            u["current_rotation_id"] = Rotation().ToString();
            u["builder_count"] = "2";
            u["likes"] = "0";
            u["date_castle_modified"] = Now();
            foreach (string k in Names(COUNTERS)) u[k] = "0";
            foreach (string k in Names(ITEMS + ",achievements_completed")) u[k] = string.Empty;
            u["city_star_mastery_bit_list"] = string.Join(":", Enumerable.Repeat("0", CITY_COUNT));
            byte[] achievements = _server.ReadDataFile("AchievementData.csv");	// one NotStarted per achievement id, the index the client reads
            int count = achievements == null ? 0 : Encoding.UTF8.GetString(achievements).Split('\n').Skip(1).Select(l => l.Split(',')[0].Trim()).Where(c => c.Length > 0).Select(c => int.Parse(c) + 1).DefaultIfEmpty(0).Max();
            u["achievements_completed"] = string.Join(":", Enumerable.Repeat("0", count));
            _users.Add(u);
            SeedRoom(u, "CastleHeartRoom", 45);
            SeedRoom(u, "Dock", 44);
            return F(r["connect_id"], Cols(N_ROW, Fresh(u)));
        }

        // A new castle starts with the heart room and the dock (room type ids from RoomsData.csv, as the game's editor places them).
        private void SeedRoom(Rec pUser, string pRoomName, int pTile)
        {
            byte[] csv = _server.ReadDataFile("RoomsData.csv");
            string[] row = csv == null ? null : Encoding.UTF8.GetString(csv).Split('\n').Select(l => l.TrimEnd('\r').Split(','))
                .FirstOrDefault(c => c.Length > 4 && c[4].Trim() == pRoomName);
            if (row == null) return;
            _rooms.Add(new Rec { ["player_room_id"] = NextId("rooms").ToString(), ["player_id"] = pUser["player_id"], ["room_id"] = row[0].Trim(),
                ["skin_id"] = "1", ["publish_room_tile_id"] = pTile.ToString(), ["current_room_tile_id"] = pTile.ToString(),
                ["is_validated"] = "0", ["upgrade_lvl"] = row[3].Trim() == string.Empty ? "1" : row[3].Trim(), ["rot_iteration"] = "0" });
        }

        private string CollectRotationBadge(Request r)
        {
            Rec u = User(r);
            if (u == null) return Json(new Dictionary<string, object> { ["success"] = false });
            u["current_rotation_id"] = Rotation().ToString();
            int[] badge = BADGES.Select(b => new[] { int.Parse(b[3]), int.Parse(b[4]) }).LastOrDefault(b => Int(u, "mp_ranking") >= b[0]);
            u["mp_ranking"] = (badge != null ? badge[0] : 0).ToString();
            return Json(new Dictionary<string, object> { ["success"] = true, ["current_rotation_id"] = _rotationId, ["rank_points"] = Int(u, "mp_ranking"), ["date_next_rotation"] = RotationEnd() });
        }

        // --- Characters ---

        private Rec Character(Request r)
        {
            return _chars.Find(c => c["player_id"] == r["player_id"] && c["char_id"] == r["char_id"]);
        }

        private void PutCharacter(Request r)
        {
            Rec c = Character(r);
            if (c == null) _chars.Add(c = new Rec { ["char_name"] = string.Empty });
            foreach (string k in Names("player_id," + C_ROW).Where(k => r.Params.ContainsKey(k))) c[k] = r[k];
        }

        // --- Rooms and placeables: the client's temporary ids (its connect ids) are mapped to the ids given here ---

        private int RealId(Request r, string pKind, string pParam)
        {
            int id = r.Int(pParam), real;
            return id >= FIRST_TEMP_ID && _tempIds.TryGetValue(r["player_id"] + ":" + pKind + ":" + id, out real) ? real : id;
        }

        private Rec Room(Request r, string pParam)
        {
            string id = RealId(r, "room", pParam).ToString();
            return _rooms.Find(x => x["player_room_id"] == id && x["player_id"] == r["player_id"]);
        }

        private Rec Placeable(Request r, string pParam)
        {
            string id = RealId(r, "placeable", pParam).ToString();
            return _placeables.Find(x => x["placeable_id"] == id && x["player_id"] == r["player_id"]);
        }

        private string NewRoom(Request r)
        {
            Rec room = Copy(r, "player_id,room_id,skin_id,publish_room_tile_id,current_room_tile_id,is_validated,upgrade_lvl,rot_iteration");
            room["player_room_id"] = NextId("rooms").ToString();
            _tempIds[r["player_id"] + ":room:" + r["connect_id"]] = int.Parse(room["player_room_id"]);
            _rooms.Add(room);
            return F(r["connect_id"], r["player_id"], Cols(R_ROW, room));
        }

        private string NewPlaceable(Request r)
        {
            Rec p = Copy(r, "player_id,object_type,object_id,publish_tile_id,current_tile_id,upgrade_lvl,last_collect_time,last_upgrade_time,rot_iteration,is_validated");
            p["placeable_id"] = NextId("placeables").ToString();
            p["player_room_id"] = p["room_id"] = RealId(r, "room", "player_room_id").ToString();
            p["repair_start_time"] = DateTime.MinValue.ToString(DATE, CultureInfo.InvariantCulture);
            _tempIds[r["player_id"] + ":placeable:" + r["connect_id"]] = int.Parse(p["placeable_id"]);
            _placeables.Add(p);
            return F(r["connect_id"], Cols(NEW_P_ROW, p));
        }

        private string PutPlaceable(Request r)
        {
            Rec p = Placeable(r, "placeable_id");
            if (p == null) _placeables.Add(p = new Rec { ["placeable_id"] = RealId(r, "placeable", "placeable_id").ToString(), ["player_id"] = r["player_id"] });
            Put(r, p, Names("object_type,object_id,publish_tile_id,current_tile_id,upgrade_lvl,last_collect_time,last_upgrade_time,rot_iteration,repair_start_time,is_validated"));
            p["player_room_id"] = p["room_id"] = RealId(r, "room", "player_room_id").ToString();
            return F(r["connect_id"], r["player_id"]);
        }

        // --- Opponents and battles ---

        private string NextOpponent(Request r)
        {
            int heart = r.Int("castle_heart_lvl");
            Rec match = _users.Where(u => u["player_id"] != r["player_id"] && u["is_castle_validated"] == "1" && ParseDate(u["shield_end_time"]) <= DateTime.UtcNow)
                .OrderBy(u => Math.Abs(Int(u, "castle_heart_lvl") - heart)).ThenBy(u => Fresh(u)["is_logged_in"]).ThenBy(u => Guid.NewGuid()).FirstOrDefault();
            return Table(r, match == null ? new string[0] : new[] { OpponentRow(match, r) });
        }

        private string NewBattleLog(Request r)
        {
            Rec avenged = r["is_revenge_battle"] == "1" ? _logs.Find(l => l["entry_id"] == r["revenge_battle_id"]) : null;
            Rec log = Copy(r, B_ROW.Substring("entry_id,".Length) + ",rotation_id,time_taken");
            log["entry_id"] = NextId("battle_logs").ToString();
            log["date_added"] = Now();
            log["is_new"] = "1";
            log["details_id"] = "-1";
            if (r.Params.ContainsKey("details_healths_json"))
            {
                log["details_id"] = NextId("battle_details").ToString();
                log["details_healths_json"] = Regex.Replace(r["details_healths_json"], @"-?\d+\.\d+(?:[eE][-+]?\d+)?",
                    m => Math.Round(double.Parse(m.Value, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture));
                // the defender's objects that fell in the battle start their repair
                using (JsonDocument healths = JsonDocument.Parse(log["details_healths_json"]))
                    foreach (JsonProperty item in healths.RootElement.GetProperty("items").EnumerateObject().Where(i => i.Value.GetDouble() <= 0))
                    {
                        Rec fallen = _placeables.Find(p => p["placeable_id"] == item.Name && p["player_id"] == log["defender_id"]);
                        if (fallen != null) fallen["repair_start_time"] = Now();
                    }
            }
            if (avenged != null) avenged["can_revenge"] = "0";	// the avenged entry offers no more revenge
            _logs.Add(log);
            return F(r["connect_id"], Cols(B_ROW + ",time_taken", log));
        }

        private string RevengeBattleLogs(Request r)
        {
            DateTime lastLogin = ParseDate(r["last_login_time"]);
            // the battles the player can still take revenge for (an avenged one, or a revenge itself, is not offered)
            List<Rec> logs = _logs.Where(l => l["defender_id"] == r["player_id"] && l["can_revenge"] != "0").Reverse().Take(TOP_PLAYERS).Reverse().ToList();
            IEnumerable<string> logRows = logs.Select(l => Cols(B_ROW + ",is_new,time_taken,details_id,date_added",
                new Rec { ["is_new"] = ParseDate(l["date_added"]) > lastLogin ? "1" : "0" }, l));
            IEnumerable<string> attackers = logs.Select(l => l["attacker_id"]).Distinct().Where(id => id != r["player_id"])
                .Select(id => _users.Find(u => u["player_id"] == id)).Where(u => u != null).Select(u => OpponentRow(u, r));
            return F(r["connect_id"], r["player_id"]) + HEAD + string.Join(ROWS, logRows) + HEAD + string.Join(ROWS, attackers);
        }

        private string OpponentRow(Rec pUser, Request r)
        {
            return Cols(O_ROW, new Rec { ["is_liked"] = _likes.Contains(r["player_id"] + ":" + pUser["player_id"]) ? "1" : "0" }, Fresh(pUser));
        }

        // --- Rotation, badges, data versions ---

        private int Rotation()
        {
            for (; DateTime.UtcNow >= _rotationEnd; _rotationEnd += ROTATION_LENGTH) _rotationId++;
            return _rotationId;
        }

        private string RotationEnd()
        {
            Rotation();
            return _rotationEnd.ToString(DATE, CultureInfo.InvariantCulture);
        }

        private static int[] Badge(int pId)
        {
            string[] b = BADGES.FirstOrDefault(x => x[0] == pId.ToString());
            return b == null ? null : new[] { int.Parse(b[3]), int.Parse(b[4]) };
        }

        // Each CSV's version: minutes from 2020 to its last change (a whole number that a float holds exactly, and that rises with each edit).
        private string CSVVersions()
        {
            if (_server.DataFolder == null) return "{}";
            return Json(Directory.GetFiles(_server.DataFolder, "*.csv").OrderBy(f => f).ToDictionary(f => Path.GetFileNameWithoutExtension(f),
                f => (object)(long)(File.GetLastWriteTimeUtc(f) - new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMinutes));
        }

        // The equipment bundles' versions (type "Equipment_<Kind>s", the items' internal names, version 1; the bundles are blank
        // art): with none, the game skips a hero's equipment and so the weapon's projectile. Other bundles need no entry.
        private string AssetVersions()
        {
            if (_server.DataFolder == null) return "{}";
            var types = new Dictionary<string, object>();
            foreach (string file in Directory.GetFiles(_server.DataFolder, "EquipmentData_*.csv").OrderBy(f => f))
            {
                string kind = Path.GetFileNameWithoutExtension(file).Substring("EquipmentData_".Length).TrimEnd('s');
                types["Equipment_" + kind + "s"] = File.ReadAllLines(file).Skip(1).Select(l => l.Split(',')).Where(c => c.Length > 1 && c[1].Length > 0)
                    .Select(c => c[1]).Distinct().ToDictionary(n => n, n => (object)1);
            }
            return Json(types);
        }

        // --- Helpers ---

        private Rec User(Request r)
        {
            return _users.Find(u => u["player_id"] == r["player_id"]);
        }

        private Rec ByName(string pName)
        {
            return _users.Find(u => string.Equals(u["player_name"], pName, StringComparison.OrdinalIgnoreCase));
        }

        // The values a row reports that are not stored: whether the user is online and in an older rotation, and when the rotation ends.
        private Rec Fresh(Rec u)
        {
            u["is_logged_in"] = DateTime.UtcNow - ParseDate(u["_last_seen"]) < LOGGED_IN_WINDOW ? "1" : "0";
            u["is_new_rotation"] = Int(u, "current_rotation_id") < Rotation() ? "1" : "0";
            u["date_next_rotation"] = RotationEnd();
            return u;
        }

        private string Put(Request r, Rec pTarget, IEnumerable<string> pNames)
        {
            if (pTarget == null || (pTarget.ContainsKey("player_password") && r.Params.ContainsKey("player_password") && pTarget["player_password"] != r["player_password"])) return "N/A";
            foreach (string k in pNames.ToList()) if (r.Params.ContainsKey(k) && k != "connect_id" && k != "class_name" && k != "method_name") pTarget[k] = r[k];
            return F(r["connect_id"], r["player_id"]);
        }

        private string Table(Request r, IEnumerable<string> pRows, string pExtraHeader = null)
        {
            string header = pExtraHeader == null ? F(r["connect_id"], r["player_id"]) : F(r["connect_id"], r["player_id"], pExtraHeader);
            return header + HEAD + string.Join(ROWS, pRows);
        }

        private string OwnTable(Request r, List<Rec> pRecs, string pCols)
        {
            List<Rec> own = pRecs.Where(x => x["player_id"] == r["player_id"]).ToList();
            return own.Count == 0 ? F("N/A", r["connect_id"], r["player_id"]) : Table(r, own.Select(x => Cols(pCols, x)));
        }

        private static Rec Copy(Request r, string pNames)
        {
            Rec rec = new Rec();
            foreach (string k in Names(pNames)) rec[k] = r[k];
            return rec;
        }

        private int NextId(string pTable)
        {
            int id;
            _lastIds.TryGetValue(pTable, out id);
            return _lastIds[pTable] = id + 1;
        }

        private static string Cols(string pNames, params Rec[] pRecs)
        {
            return string.Join(";", Names(pNames).Select(k => pRecs.Select(x => { string v; return x.TryGetValue(k, out v) ? v : null; }).FirstOrDefault(v => v != null) ?? string.Empty));
        }

        private static string[] Names(string pNames)
        {
            return pNames.Split(',');
        }

        private static string F(params object[] pFields)
        {
            return string.Join(";", pFields.Select(f => Convert.ToString(f, CultureInfo.InvariantCulture)));
        }

        private static int Int(Rec x, string k)
        {
            int v;
            return int.TryParse(x[k], out v) ? v : 0;
        }

        private static string Json(object pValue)
        {
            return JsonSerializer.Serialize(pValue, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        private static string Now()
        {
            return DateTime.UtcNow.ToString(DATE, CultureInfo.InvariantCulture);
        }

        // Dates come as yyyy-MM-dd HH:mm:ss or as the client's y:M:d:h:m:s; anything else is "never".
        private static DateTime ParseDate(string pDate)
        {
            int[] n = Regex.Matches(pDate ?? string.Empty, @"\d+").Select(m => int.Parse(m.Value)).ToArray();
            try { return n.Length >= 6 ? new DateTime(n[0], n[1], n[2], n[3], n[4], n[5]) : DateTime.MinValue; }
            catch (ArgumentException) { return DateTime.MinValue; }
        }
    }
}
