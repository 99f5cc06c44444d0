/*
 * Rule type read from a table row.
 */
using System.Collections.Generic;

public class MissionRuleType : ICacheable
{
    public MissionRuleType(){}

    public MissionRuleType(IList<string> cols)
    {
        Set(cols);
    }

    public int id { get; private set; }
    public string description { get; private set; }

    // 読み込み
    public void Set(IList<string> cols)
    {
        id = int.Parse(cols[0]);
        // Taken as is, without the CR replacement the other tables apply.
        description = cols[1];
    }
}
