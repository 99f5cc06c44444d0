/*
 * Base list entry. Update records the row index that GetSelected later matches against.
 */
using UnityEngine;

public class ListViewItemBase
{
    public int idx;

    public virtual void Update(int idx, GameObject go)
    {
        this.idx = idx;
    }
}
