/*
 * Empty MonoBehaviour with an explicit, empty parameterless constructor.
 */
using UnityEngine;

public class VsEquip : MonoBehaviour
{

    public VsEquip()
    {
    }
}
