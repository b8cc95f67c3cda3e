using UnityEngine;

public class Shadow : MonoBehaviour {
	/// <summary>
	/// After instantiateModel for plane.at6, SceneTests expects 0.07.
	/// </summary>
	public static float shift;
}
