/*
 * Schedules Android local notifications when the game is paused and cancels them when it resumes.
 * On pause, four builders each create GameNotification entries with text and register and delivery
 * times: one for fixed away messages, one for placed castle objects, one for resource generators
 * and one for recruited characters. Each entry goes through RegisterNotification, which queues it
 * only if its interval is positive, and the queue is then handed to EtceteraAndroid for
 * scheduling. On resume, and once in Awake, every pending scheduled notification is cancelled and
 * the queue is emptied, so each pause rebuilds the set from the current game state.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

public class NotificationManager : Singleton<NotificationManager>
{
    /// <summary>
    /// When set, Log writes each scheduling and cancellation message to the Unity console as an
    /// error entry.
    /// </summary>
    public bool LogNotifications;
    private Dictionary<string, GameNotification> __notificationsById = new Dictionary<string, GameNotification>();
	/// <summary>
	/// Notifications collected for one pause: filled by RegisterNotification, scheduled in
	/// OnApplicationPause and emptied on resume.
	/// </summary>
	private List<GameNotification> __notificationsToIssue = new List<GameNotification>();
    private string NOTIFICATIONS_FILE_Name = "/gameNotifications.xml";

    private void Awake()
    {
        // Cancels anything still scheduled from an earlier pause, so nothing stays pending once
        // the game is running.
        EtceteraAndroid.cancelAllNotifications();
    }
    private void OnApplicationPause(bool pauseStatus)
    {
        // Unity passes true when the app goes to the background and false when it returns.
        if (pauseStatus)
        {
            // The builders only queue notifications, and nothing is scheduled until the loop below
            // runs, so all four must finish first.
            RegisterAwayNotifications();
            RegisterSpawnNotifications();
            RegisterResourceNotifications();
            RegisterHeroNotifications();

            for (int i = 0; i < __notificationsToIssue.Count; i++)
            {
                GameNotification notification = __notificationsToIssue[i];
                // Only the interval and the text change from one notification to the next; the
                // remaining arguments are the same fixed values for each.
                EtceteraAndroid.scheduleNotification((long)notification.intervalInSeconds, notification.Text, string.Empty, string.Empty, string.Empty, -1);
                Log("Issued notification for id : " + notification.Id + ". Will run in " + notification.intervalInSeconds + ". Text: " + notification.Text);
            }
        }
        else
        {
            EtceteraAndroid.cancelAllNotifications();
            // Emptying the queue here stops the next pause from scheduling this pause's
            // notifications a second time.
            __notificationsToIssue.Clear();

            Log("Cancelled all local notifcations");
        }
    }


	public void RegisterNotification(GameNotification notification)
	{
		// A notification whose interval is zero or negative is dropped without any message.
		if (notification.intervalInSeconds <= 0) return;

		__notificationsToIssue.Add(notification);
	}
    
#region Away Notifications
    private void RegisterAwayNotifications()
    {
        // Keys are delays in seconds: 20 hours is 72000, 3 days is 259200 and 5 days is 432000,
        // each measured from the current UTC time.
        Dictionary<int, string> awayTimes = new Dictionary<int, string>()
        {
            {(int)TimeSpan.FromHours(20).TotalSeconds, "Come back before your daily bonus progress resets! You're on your way to free gems!" },
            {(int)TimeSpan.FromDays(3).TotalSeconds, "Dragons are getting bolder, we need to attack and strike fear in them!" },
            {(int)TimeSpan.FromDays(5).TotalSeconds, "Villagers are getting worried, rumours say their Heroes are in hiding!" }
        };

        foreach (KeyValuePair<int, string> awayNotification in awayTimes)
        {
            GameNotification notification = new GameNotification();

            // The id contains the seconds key, so the first entry gets the id "72000HoursAway".
            notification.Id = string.Format("{0}HoursAway", awayNotification.Key);
            notification.Text = awayNotification.Value;
            notification.RegisterTime = DateTime.UtcNow;
            notification.DeliveryTime = notification.RegisterTime.AddSeconds(awayNotification.Key);

            Singleton<NotificationManager>.Instance.RegisterNotification(notification);
        }
    }
#endregion

#region Monster & Defense Spawn Notifications
    private void RegisterSpawnNotifications()
    {
        List<PlaceableData> myPlacedObjects = Singleton<GameManager>.Instance.playerData.MyCastleLayout.allPlacedObjects;
        // Only these four placed-object types can produce a notification; every other type is
        // skipped before any data lookup.
        ActorType[] validTypes = new ActorType[4] { ActorType.Defense, ActorType.RevGen, ActorType.Monster, ActorType.CastleHeart };

        for (int i = 0; i < myPlacedObjects.Count; i++)
        {
            PlaceableData data = myPlacedObjects[i];
            string message = string.Empty;

            if (Array.IndexOf(validTypes, data.objectType) < 0)
                continue;

            ActorData actor = null;

            switch (data.objectType)
            {
                case ActorType.Defense:
                    // Defense and RevGen data are looked up for the next level, upgradeLvl + 1,
                    // while Monster and CastleHeart data are looked up by object id alone.
                    actor = Singleton<DataManager>.Instance.GetDefenseData(data.objectID, data.upgradeLvl + 1);
                    message = string.Format("{0} is done building. Upgrade now for better defense",actor.displayName);
                    break;
                case ActorType.RevGen:
                    actor = Singleton<DataManager>.Instance.GetRevGenData(data.objectID, data.upgradeLvl + 1);
                    message = string.Format("{0} is done building. Upgrade now for better defense", actor.displayName);
                    break;
                case ActorType.Monster:
                    actor = Singleton<DataManager>.Instance.GetMonsterCharacterData(data.objectID);
                    message = string.Format("{0} has spawned.  Now they can defend your Castle!",actor.displayName);
                    break;
                case ActorType.CastleHeart:
                    actor = Singleton<DataManager>.Instance.GetCastleHeartData(data.objectID);
                    message = string.Format("{0} is done building. Upgrade now for better defense", actor.displayName);
                    break;
                default:
                    continue;
            }

            // Repair counts as running while repairStartTime plus the repair span is still later
            // than UTC now. Example: a repair started 30 minutes ago with a 45-minute span leaves
            // 15 minutes, so the ticks are positive.
            bool isRepairing = ((data.repairStartTime.Add(actor.repairTimeSpan)) - DateTime.UtcNow).Ticks > 0;
            // Any lastUpgradeTime other than the literal "N/A" counts as an upgrade in progress.
            bool isUpgrading = (data.lastUpgradeTime != "N/A");

            if (isRepairing || isUpgrading)
            {
                GameNotification notification = new GameNotification();

                notification.Text = message;
                notification.RegisterTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;

                // Repair takes precedence, so an object that is both repairing and upgrading gets
                // the repair finish time.
                if (isRepairing)
                {
                    notification.DeliveryTime = data.repairStartTime.Add(actor.repairTimeSpan);
                }
                else if (isUpgrading)
                {
                    DateTime lastUpgradeTime = GameManager.StringToDateTime(data.lastUpgradeTime, false);

                    // deliverTime is added as minutes after the parsed upgrade start time.
                    notification.DeliveryTime = lastUpgradeTime.AddMinutes(actor.deliverTime);
                }
                // The id is taken from the placed object itself rather than built from the
                // message.
                notification.Id = data.notificationId;

                Singleton<NotificationManager>.Instance.RegisterNotification(notification);
            }
        }
    }
#endregion

#region Resource Notifications
    private void RegisterResourceNotifications()
    {
        List<PlaceableData> myPlacedObjects = Singleton<GameManager>.Instance.playerData.MyCastleLayout.allPlacedObjects;

        // No resource notifications are queued while the castle is not validated.
        if (!Singleton<GameManager>.Instance.playerData.IsCastleValidated) return;

        for (int i = 0; i < myPlacedObjects.Count; i++)
        {
            PlaceableData data = myPlacedObjects[i];

            if (data.objectType != ActorType.RevGen) continue;

            RevGenData revActor = Singleton<DataManager>.Instance.GetRevGenData(data.objectID, data.upgradeLvl + 1);

            // filling bar not full
            try
            {
                DateTime lastCollectDate = GameManager.StringToDateTime(data.lastCollectTime, false);
                TimeSpan timeElapsed = DateTime.UtcNow - lastCollectDate;
                // The stored amount is estimated linearly as the production rate times the seconds
                // since the last collection.
                float currStorage = revActor.prodPerSecond * (float)timeElapsed.TotalSeconds;

                float amtToFillStorage = revActor.maxStorage - currStorage;
                // Clamping at zero means an overfilled store is treated the same as an exactly
                // full one, and both are skipped below.
                amtToFillStorage = (amtToFillStorage < 0) ? 0 : amtToFillStorage;

                // no room to store anymore
                if (amtToFillStorage == 0)
                    continue;

                // Example: with prodPerSecond 2, maxStorage 1000 and 300 seconds since collection,
                // storage is 600, 400 is left to fill and delivery comes 200 seconds from now.
                int secondsToFillStorage = Mathf.FloorToInt(amtToFillStorage / revActor.prodPerSecond);
                GameNotification notification = new GameNotification();
                string resource = "Gold";

                // Any resource type not listed here keeps the default "Gold" label.
                switch (revActor.generatedResource)
                {
                    case ResourceType.Gold: resource = "Gold"; break;
                    case ResourceType.Gem: resource = "Gem"; break;
                    case ResourceType.Iron: resource = "Iron"; break;
                    case ResourceType.Elixir: resource = "Elixir"; break;
                    case ResourceType.Wood: resource = "Wood"; break;
                }
                notification.Id = data.notificationId;
                notification.Text = string.Format("Your {0} is full! Claim your {1} so it doesn't go to waste!",revActor.displayName, resource);
                notification.RegisterTime = DateTime.UtcNow;
                notification.DeliveryTime = notification.RegisterTime.AddSeconds(secondsToFillStorage);

                Singleton<NotificationManager>.Instance.RegisterNotification(notification);
            }
            catch (FormatException fe)
            {
                // A FormatException raised anywhere in the try block skips only this generator,
                // and the loop goes on to the next object.
                Debug.LogError(fe.Message);
            }
        }
    }
#endregion

#region Heroes Notifications
    private void RegisterHeroNotifications()
    {
        List<CharacterData> playerActors = Singleton<GameManager>.Instance.PlayerCharDataList;
        // Only characters that are recovering or not yet delivered get a notification.
        RecruitState[] validHeroStates = { RecruitState.Recovering, RecruitState.UnDelivered };

        for (int i = 0; i < playerActors.Count; i++)
        {
            CharacterData data = playerActors[i];

            if (Array.IndexOf(validHeroStates, data.charState) < 0) continue;

            GameNotification notification = new GameNotification();
            // recoveryTime is treated as minutes and turned into seconds, so 15 becomes 900; the
            // same value is used for both states.
            float recoveryTime = data.recoveryTime * 60f;

            notification.Id = data.notificationId;
            
            if (data.charState == RecruitState.Recovering)
            {
                notification.Text = string.Format("{0} is done healing - Let's get back to battle!", data.displayName);
            } 
            else if (data.charState == RecruitState.UnDelivered)
            {
                notification.Text = string.Format("{0} has completed their journey. They're ready to fight for you!", data.displayName);
            }
            // Delivery is counted from the synced clock's current time, not from DateTime.UtcNow
            // as the away and resource builders use.
            notification.RegisterTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
            notification.DeliveryTime = notification.RegisterTime.AddSeconds(recoveryTime);

            Singleton<NotificationManager>.Instance.RegisterNotification(notification);
        }
    }
#endregion

    private void Log(string message)
    {
        if (LogNotifications) 
            Debug.LogError(message);
    }
}
