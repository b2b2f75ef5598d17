/*
 * Shows the remaining time as text and the elapsed fraction on a slider, both measured against
 * GameManager's network-synced clock.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

public class TimeSlider : MonoBehaviour {

	public Text textTimeRemaining;
	public Text textAction;
	public Slider timeSlider;

	public Image mugshotImage;
	
	public void UpdateTimeSlider(DateTime pStartTime, DateTime pEndTime)
	{
		TimeSpan timeRemaining = pEndTime - Singleton<GameManager>.Instance.netSyncClock.NowTime;
		TimeSpan timeElapsed = Singleton<GameManager>.Instance.netSyncClock.NowTime - pStartTime;
		TimeSpan timeOverall = pEndTime - pStartTime;
		
		textTimeRemaining.text = GameManager.TimeSpanToString(timeRemaining);
		// This is the elapsed fraction of the span: start 10:00, end 10:10 and now 10:04 give
		// 240/600 = 0.4.
		timeSlider.value = (float)timeElapsed.TotalSeconds / (float)timeOverall.TotalSeconds;
	}
}
