/*
 * A Dictionary that keeps its keys in a linked list with the most recently added or read key at
 * the front. When an add pushes the count past the size limit, it evicts the key at the back and
 * passes its value to a callback. The ordering and eviction apply only through this type's own
 * members, because they hide the base members rather than override them. For example, with size 2,
 * after adding A and B, reading A and adding C, B is evicted.
 */
using System.Collections.Generic;
using System;
using System.Linq;

public class LruDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
  private readonly int size;
  private readonly LinkedList<TKey> lru = new LinkedList<TKey>();

  public LruDictionary( int size )
  {
    this.size = size;
  }

  public new TValue this[ TKey key ]
  {
    get
    {
      TValue value = base[ key ];

      // Reading a key moves it to the front, so it is the last one evicted.
      lru.Remove( key );
      lru.AddFirst( key );

      return value;
    }
  }

  public void Add( TKey key, TValue value, Action<TValue> onOverflowed )
  {
    base.Add( key, value );
    lru.AddFirst( key );

    if ( lru.Count > size )
      RemoveLast( onOverflowed );
  }

  public new void Add( TKey key, TValue value )
  {
    Add( key, value, null );
  }

  public bool Remove( TKey key, Action<TValue> onDestroy )
  {
    // The key is unlinked before the presence check; onDestroy receives the value while it is
    // still stored.
    lru.Remove( key );

    if ( this.ContainsKey( key ) == false )
      return false;

    if ( onDestroy != null )
      onDestroy( base[ key ] );

    return base.Remove( key );
  }

  public new bool Remove( TKey key )
  {
    return Remove( key, null );
  }

  /// <summary>
  /// Returns false whenever onMissing supplied the value, even though that value is now stored, and
  /// storing it can evict another entry.
  /// </summary>
  public bool TryGetValue( TKey key, out TValue value, Func<TKey, TValue> onMissing, Action<TValue> onOverflowed = null )
  {
    if ( this.ContainsKey( key ) )
    {
      value = this[ key ];
      return true;
    }

    // The value from onMissing is stored, so a missing key is cached from then on.
    value = onMissing( key );
    this.Add( key, value, onOverflowed );

    return false;
  }

  public TValue TryGetValue( TKey key, Func<TKey, TValue> onMissing, Action<TValue> onOverflowed = null )
  {
    TValue value;
    TryGetValue( key, out value, onMissing, onOverflowed );
    return value;
  }

  public new bool TryGetValue( TKey key, out TValue value )
  {
    if ( base.TryGetValue( key, out value ) )
    {
      value = this[ key ];
      return true;
    }

    return false;
  }

  /// <summary>
  /// Unlike Clear(), this removes entries from the oldest to the newest, so onDestroy sees every
  /// value.
  /// </summary>
  public void Clear( Action<TValue> onDestroy )
  {
    while ( lru.Any() )
      RemoveLast( onDestroy );
  }

  public new void Clear()
  {
    base.Clear();
    lru.Clear();
  }

  private void RemoveLast( Action<TValue> onDestroy = null )
  {
    Remove( lru.ElementAt( lru.Count - 1 ), onDestroy );
  }
}
