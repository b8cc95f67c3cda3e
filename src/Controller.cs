using UnityEngine;

public class Controller {
	// one named input axis a channel
	public float getAxis(int channel) {
		return Input.GetAxis("Channel"+channel);
	}
}
