/*
 * Fills the total-parameters panel for a PlayerVs. Draw finds or creates the "CharaTotalParamsVs"
 * child from the prefab kept by Awake. DrawUpdate then writes HP, attack and the word counts of
 * the player's own, equipped and companion word books, shows "-" for any that is missing, and
 * draws the growth graph.
 */
using UnityEngine;

public class DrawCharaTotalParamsVs : MonoBehaviour 
{
	private const string rootName = "CharaTotalParamsVs";
	public GameObject prefab;
	protected static GameObject prefabTemp;

	void Awake()
	{
		prefabTemp = this.prefab;
	}

	public static GameObject Draw(GameObject parentGo, PlayerVs info)
	{
		GameObject go = parentGo.FindChild( rootName );
		if (go == null)
		{
			go = DrawUtil.CreateGameObject(prefabTemp, rootName, parentGo);
		}
		else
		{
			go.SetActive(true);
		}

		// Draw
		DrawUpdate(go, info);
		return go;

	}

	private static void DrawUpdate(GameObject go, PlayerVs info)
	{
		go.SetLabel("ParamsBase/HitPoint/Value", info.MaxHitPoint.ToString());
		go.SetLabel("ParamsBase/Attack/Value", info.GetStrength().ToString());

		if (info.GetWordBook() != null)
		{
			go.SetLabel("ParamsBase/MyWords/Value", info.GetWordBook().Count().ToString() + "語");
		}
		else {
			go.SetLabel("ParamsBase/MyWords/Value", "-");
		}

		if (info.avatar.Dictionary != null) {
			// Assumes GetWordBook returns a book whenever Dictionary is non-null, because Count is
			// called on the result without a check.
			WordBook wordBook =  EquipmentManager.GetWordBook(info.avatar.Dictionary);
			go.SetLabel("ParamsBase/EquipWords/Value", wordBook.Count().ToString() + "語");
		}
		else {
			go.SetLabel("ParamsBase/EquipWords/Value", "-");
		}

		if (info.Companion != null) {
			go.SetLabel("ParamsBase/FriendWords/Value", info.Companion.GetWordBook().Count().ToString() + "語");
		}
		else {
			go.SetLabel("ParamsBase/FriendWords/Value", "-");
		}

		// 成長グラフ
		if (info.GetWordBook() != null)
		{
			if( info.GetTrends() != null )
			{
				DrawTrendGraphVs.Draw(go.transform.FindChild("DicStatusBase/GraphRoot").gameObject,true,info.GetTrends());
			}
			else
			{
				DrawTrendGraphVs.Draw(go.transform.FindChild("DicStatusBase/GraphRoot").gameObject,true,null);
			}
		}
	}
}
