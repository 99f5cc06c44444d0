/// <summary>
/// Holds one mission rule built from a row of CSV columns, along with a result field for the
/// outcome of a check that callers set and reset. The list constructor and Set fill the read-only
/// properties by column position. The rule type and parent mission are looked up through
/// MissionManager.
/// </summary>
public class MissionRule : ICacheable {

  /// <summary>
  /// Starts as None, and ClearResult puts it back to None.
  /// </summary>
  public Result result;

  public MissionRule () {}

  public MissionRule (System.Collections.Generic.IList<string> cols) {
    Set (cols);
  }

  //----------------------------
  // プロパティ
  //----------------------------

  public int id { get; private set; }
  public int missionId { get; private set; }
  public MissionRuleType ruleType { get; private set; }
  public string ruleText { get; private set; }
  public float param { get; private set; }
  public float param2 { get; private set; }
  public string param3 { get; private set; }
  public string equipsJSON { get; private set; }

  /// <summary>
  /// Looked up again on every access; nothing is cached.
  /// </summary>
  public Mission mission { get { return MissionManager.GetMission (missionId); } }

  public void ClearResult () {
    result = Result.None;
  }

  public enum Result {
    None,
    Success,
    Failed
  }

  //----------------------------
  // CSV
  //----------------------------

  public void Set (System.Collections.Generic.IList<string> cols) {
    // The first two columns are required: int.Parse throws on a missing or non-numeric value.
    id = int.Parse (cols [0]);
    missionId = int.Parse (cols [1]);

    int ruleTypeId;
    // A missing or unparsable type column passes 0 to the lookup.
    ruleType = MissionManager.GetMissionRuleType (cols.Count > 2 && int.TryParse (cols [2], out ruleTypeId) ? ruleTypeId : 0);

    ruleText = cols.Count > 3 ? Util.String.ReplaceCR (cols [3]) : string.Empty;

    float p;
    // Invariant culture means "1.5" parses as 1.5 under any locale. An empty or bad value gives 0.
    param = cols.Count > 4 && float.TryParse (cols [4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out p) ? p : 0;
    param2 = cols.Count > 5 && float.TryParse (cols [5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out p) ? p : 0;

    param3 = cols.Count > 6 ? cols [6] : string.Empty;
    equipsJSON = cols.Count > 7 ? cols [7] : string.Empty;
  }
}
