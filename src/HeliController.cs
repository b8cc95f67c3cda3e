using UnityEngine;

public class HeliController : MonoBehaviour {
}
