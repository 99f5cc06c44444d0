/*
 * Holds a test screen's avatar objects, character, label references, color list and accessory and
 * dictionary slots, plus default, talk and damage blend weights starting at 1.
 */
using UnityEngine;

public class _test_avatar : MonoBehaviour
{
	public GameObject avt_M01;
	public GameObject avt_F01;

	private GameObject avatar;
	private ModelCharacter character;

	public bool male;

	private GameObject goController;

	private UILabel labelBlendLabelDefault;
	private UILabel labelBlendLabelTalk;
	private UILabel labelBlendLabelDamage;
	private bool colorModeHair = true;

	private ColorInfo[] colorList;

	private float blendDefault = 1.0f;
	private float blendTalk = 1.0f;
	private float blendDamage = 1.0f;

	public GameObject[] accessoryList = new GameObject[8];
	public GameObject[] dictionaryList = new GameObject[4];

	private const float blendStep = 0.2f;

	/// <summary>
	/// Static, so the flag is shared by every instance.
	/// </summary>
	public static bool running_test_avatar = false;
}
