/// <summary>
/// 乱入メニューの項目
/// </summary>
public class RannyuMenuInfo {
  public int index;
  public EventManager.EventInfo eventInfo;
  public RannyuMenuInfo(int index, EventManager.EventInfo eventInfo) {
    this.index = index;
    this.eventInfo = eventInfo;
  }

  /// <summary>
  /// Returns the index and event info as JSON produced by NetworkManager.ToJson.
  /// </summary>
  public override string ToString() {
    return NetworkManager.ToJson(this);
  }
}
