using UnityEngine;

public class PurchaseMenu : MonoBehaviour {
	public static int modelTypeStart;
	public static int landTypeStart;
	public static int gInd;
	public static GameItem[] gItems;
	public static int type;
}
