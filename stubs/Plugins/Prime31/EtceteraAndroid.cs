// Stands in for Prime31's EtceteraAndroid local notifications: the device's list of scheduled notifications, each also written
// to the console.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public static class EtceteraAndroid
{
    public class ScheduledNotification
    {
        public int requestCode;
        public long secondsFromNow;
        public string title;
    }

    static readonly List<ScheduledNotification> notifications = new List<ScheduledNotification>();
    static int nextRequestCode = 1;

    public static ReadOnlyCollection<ScheduledNotification> scheduledNotifications { get { return notifications.AsReadOnly(); } }

    // Returns the request code the notification is kept under (a fresh one when requestCode is -1).
    public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, int requestCode = -1)
    {
        if (requestCode == -1) requestCode = nextRequestCode++;
        notifications.RemoveAll(n => n.requestCode == requestCode);
        notifications.Add(new ScheduledNotification { requestCode = requestCode, secondsFromNow = secondsFromNow, title = title });
        Console.WriteLine("device: notification in " + secondsFromNow + " s: " + title);	// what the device would show then
        return requestCode;
    }

    public static void cancelAllNotifications()
    {
        if (notifications.Count > 0)
            Console.WriteLine("device: " + notifications.Count + " scheduled notifications cancelled");
        notifications.Clear();
    }
}
