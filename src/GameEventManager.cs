/*
 * Keeps one persistent list of callbacks for each game event type, kept across scene loads.
 * Subscribe and Unsubscribe edit the list for a type. Broadcast stamps the event type onto the
 * data and calls each listener in subscription order. Listeners whose target object has been
 * destroyed are logged and dropped during the broadcast.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameEventManager : Singleton<GameEventManager> {
  
  public delegate void OnGameEvent(GameEventData gameEventData);

  List<OnGameEvent>[] onGameEventLists;

  private void Awake() {
    DontDestroyOnLoad(gameObject);
    _instance = this;
    
    // Lists are indexed by casting the event type to int, so the enum's values must run from zero
    // without gaps.
    onGameEventLists = new List<OnGameEvent>[Enum.GetNames(typeof(GameEventType)).Length];
    for (int i = 0; i < onGameEventLists.Length; i++) {
      onGameEventLists[i] = new List<OnGameEvent>();  
    }
    
  }
  
  public void Subscribe(GameEventType gameEventType, OnGameEvent callback) {
    onGameEventLists[(int)gameEventType].Add(callback);
  }

  public void Unsubscribe(GameEventType gameEventType, OnGameEvent callback) {
    if (onGameEventLists[(int)gameEventType].Contains(callback)) {
      onGameEventLists[(int)gameEventType].Remove(callback);
    }
  }

  /// <summary>
  /// The caller's data object is modified, since its event type is overwritten before any listener
  /// runs.
  /// </summary>
  public void Broadcast(GameEventType gameEventType, GameEventData gameEventData = null) {
    if (gameEventData == null) {
      gameEventData = new GameEventData();
    }

    gameEventData.gameEventType = gameEventType;

    for (int i=0; i<onGameEventLists[(int)gameEventType].Count; i++) {
      OnGameEvent onGameEvent = onGameEventLists[(int)gameEventType][i];

      // A destroyed Unity object compares equal to null, so listeners on destroyed objects fall
      // through to the removal branch; other targets (closures, static methods) are always called.
      if (onGameEvent != null && (!(onGameEvent.Target is UnityEngine.Object target) || target != null)) {
        onGameEvent(gameEventData);
        // A listener that unsubscribed in its callback shifted the next one into slot i.
        if (i < onGameEventLists[(int)gameEventType].Count && onGameEventLists[(int)gameEventType][i] != onGameEvent) {
          i--;
        }
      }
      else {
        Debug.LogErrorFormat("Destroyed object of type '{0}' did not unsubscribe from the {1} game event",
          onGameEvent?.Target.GetType(), gameEventType);
        onGameEventLists[(int)gameEventType].RemoveAt(i);
        // Stepping back makes the next listener, shifted into slot i by RemoveAt, still get
        // called.
        i--;
      }
    }
  }
}
