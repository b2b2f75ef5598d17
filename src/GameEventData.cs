/// <summary>
/// Base payload of a broadcast, carrying the event type.
/// </summary>
public class GameEventData {
  public GameEventType gameEventType;
}
