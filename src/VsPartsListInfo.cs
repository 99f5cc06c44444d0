/*
 * Holds a list index together with either face-and-hair parts data or colour data, depending on
 * the constructor used, and ToString passes the instance to NetworkManager.ToJson.
 */
using UnityEngine;
using NW = NetworkManager;

public class VsPartsListInfo
{
	public int index;
	public ModelManager.FaceAndHairInfo	partsInfo;
	public ModelManager.ColorInfo		colorInfo;

	public VsPartsListInfo(int index, ModelManager.FaceAndHairInfo partsInfo)
	{
		this.index		= index;
		this.partsInfo	= partsInfo;
	}
	public VsPartsListInfo(int index, ModelManager.ColorInfo colorInfo)
	{
		this.index		= index;
		this.colorInfo	= colorInfo;
	}

	public override string ToString ()
	{
		return NW.ToJson<VsPartsListInfo>(this);
	}
}
