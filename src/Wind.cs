/*
 * Computes the wind from a looping profile. Setting loadFlag to 1 makes the next calcWind read the
 * profile again and restart it at step 0, so loadFlag must be 1 before the first call, since
 * profile starts null. Each call adds dt and writes the wind for the current step into
 * ctx.windVect.
 */
using UnityEngine;
using System;

public class Wind {
	public string windPath;
	public string windScriptName;
	public int loadFlag;
	public float windDir;
	public float windCoef;
	private Context ctx;
	private float[][] profile;
	private int step;
	private float stepTime;

	public Wind(Context ctx) {
		this.ctx = ctx;
	}

	// a profile line: seconds speed direction lift; the lines repeat from the first after the last
	public void calcWind(float dt) {
		if(loadFlag == 1) {
			loadFlag = 0;
			step = 0;
			stepTime = 0;
			string[] lines = ctx.readResourceText(windPath+"/"+windScriptName);
			profile = new float[lines.Length][];
			char[] chd = { ' ' };
			for(int i = 0;i < lines.Length;i++) {
				profile[i] = Array.ConvertAll(lines[i].Split(chd, StringSplitOptions.RemoveEmptyEntries), s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
			}
			if(Context.debugFlag) Debug.Log("wind profile "+windScriptName+" steps="+profile.Length);
		}
		stepTime += dt;
		// Carries the leftover time forward. For example, with steps of 2 s and 3 s and stepTime
		// 4.5, the result is step 1 with 2.5 s spent.
		while(stepTime >= profile[step][0]) {
			stepTime -= profile[step][0];
			step = (step+1) % profile.Length;
		}
		float[] p = profile[step];
		// The speed points along z, turned about y by windDir plus the step's direction in
		// degrees, and the lift is added upward; both are scaled by windCoef.
		ctx.windVect = Quaternion.Euler(0, windDir+p[2], 0) * new Vector3(0, 0, p[1]*windCoef) + Vector3.up * (p[3]*windCoef);
	}
}
