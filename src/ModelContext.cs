using UnityEngine;

/// <summary>
/// SceneTests expects Context.instantiateModel to give this its model's type and item.
/// </summary>
public class ModelContext : MonoBehaviour {
	public int mType;
	public GameItem myGameItem;

	public void setMType(int t) {
		mType = t;
	}

	public void setMyGameItem(GameItem gi) {
		myGameItem = gi;
	}
}
