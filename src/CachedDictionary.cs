/*
 * Dictionary whose values must be ICacheable classes with parameterless constructors; adds no
 * members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Org.BouncyCastle.Utilities.Zlib;
using UnityEngine;

public class CachedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    where TValue : class, ICacheable, new()
{
}
