using System.Collections.Generic;

/// <summary>
/// A master-data row kept in a CachedDictionary; a reload sets the cached instance in place.
/// </summary>
public interface ICacheable
{
	void Set(IList<string> cols);
}
