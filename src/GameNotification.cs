/*
 * Holds a notification's text with its register and delivery times, and exposes both times as
 * strings of seconds since the Unix epoch. Setting a timestamp string parses it as a double. If
 * parsing throws, the error is logged and the time falls back to the epoch itself.
 * intervalInSeconds is measured from the current UTC time to DeliveryTime.
 */
using UnityEngine;
using System;
/// <summary>
/// Notification Class
/// Holds the notification text with its register and delivery times,
/// convertible to and from Unix timestamps.
/// </summary>

public class GameNotification {

    public string Id = string.Empty;
    
    public string Text;
    public DateTime RegisterTime;
    public DateTime DeliveryTime;

	public int intervalInSeconds {
        // The cast truncates toward zero, so 90.7 seconds left gives 90; the value goes negative
        // once delivery has passed.
        get { return (int)(DeliveryTime.Subtract(DateTime.UtcNow).TotalSeconds); }
	}

    public string RegisterTimestamp
    {
        get {
            DateTime epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // RegisterTime of 1970-01-01 00:01:30 UTC gives "90".
            return (RegisterTime - epochTime).TotalSeconds.ToString(); 
        }
        set { 
            DateTime epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            double time = 0;
            try {
                time = System.Convert.ToDouble(value);
            } catch (Exception e) {
                Debug.LogError(e);
            }
            this.RegisterTime = epochTime.AddSeconds(time); 
        }
    }
    
    public string DeliveryTimestamp
    {
        get
        {
            DateTime epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (DeliveryTime - epochTime).TotalSeconds.ToString(); 
        }
        set 
        {
            DateTime epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            double time = 0;
            try {
                time = System.Convert.ToDouble(value);
            } catch (Exception e) {
                Debug.LogError(e);
            }
            this.DeliveryTime = epochTime.AddSeconds(time);
        }
    }
}
