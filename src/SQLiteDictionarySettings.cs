/*
 * Stores a database name as a serializable asset setting, defaulting to "import_test.db"; Import
 * copies that name from another settings instance.
 */
using UnityEngine;

/// <summary>
/// Settings area for MasterData.
/// </summary>
/// 
[System.Serializable]
public class SQLiteDictionarySettings : ScriptableObject
{
    [SerializeField]
    string
        database = "import_test.db";

    public string Database
    {
        get
        {
            return database;
        }
        set
        {
            database = value;
        }
    }

    public void Import(SQLiteDictionarySettings settings)
    {
        database = settings.database;
    }
}
