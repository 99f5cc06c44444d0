/// <summary>
/// A master-data row kept in a CachedDictionary.
/// </summary>
public interface ICacheable
{
}
