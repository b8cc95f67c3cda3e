/*
 * Drives Context through Engine.frame and checks what each frame changes. It covers the wind
 * vector for several wind profiles, demo mode moving and turning a bare Rigidbody model from the
 * channel axes, the K key writing a PNG screenshot, and the frame-rate count and GUI button style.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class UpdateTests {
	[Fact]
	public void windFollowsItsProfile() {
		Context ctx = Play.start(Play.install());
		ctx.windDir = 90;
		ctx.windCoef = 2;
		// Profile 13 with direction 90 and coefficient 2 is expected to give a wind of 10 along x
		// and none along z after one frame.
		ctx.loadWind(13);
		Engine.frame();
		Assert.Equal(10, ctx.windVect.x, 3);
		Assert.Equal(0, ctx.windVect.z, 3);
		ctx.loadWind(14);
		Engine.frame();
		Assert.Equal(3, ctx.windVect.y, 3);
		ctx.loadWind(1);
		// Profile 1 changes over time, and timeScale 10 makes the change show within the frame
		// limit of Play.frames.
		Time.timeScale = 10;
		Vector3 first = ctx.windVect;
		Assert.True(Play.frames(() => ctx.windVect.x != first.x));
	}

	[Fact]
	public void demoModeLiftsAndTurnsTheModel() {
		Context ctx = Play.start(Play.install());
		GameObject model = new GameObject("ModelObject");
		model.AddComponent<Rigidbody>();
		model.transform.position = new Vector3(4, 0, 0);
		ctx.modelObject = model;
		ctx.ctl = new Controller();
		ctx.demoMode = 1;
		// Channel2 at 1 should lift the model. Channel1 then moves it along z and Channel4 turns
		// it.
		Input.setAxis("Channel2", 1);
		Input.setAxis("Channel4", 0.5f);
		Engine.frame();
		Assert.True(model.transform.position.y > 0);
		Input.setAxis("Channel2", 0);
		Input.setAxis("Channel1", 1);
		Engine.frame();
		Assert.True(model.transform.position.z != 0);
		Assert.True(model.transform.rotation.y != 0);
		// The axes are set back to 0 so later tests start with the inputs at rest.
		Input.setAxis("Channel1", 0);
		Input.setAxis("Channel4", 0);
	}

	[Fact]
	public void keyKWritesScreenPng() {
		Play.start(Play.install());
		string top = Play.folder();
		// The screenshot is expected in a screenshots folder beside the Data folder, with the
		// screen size in its file name.
		Application.dataPath = top+"/Data";
		Directory.CreateDirectory(top+"/screenshots");
		Input.type("k");
		Engine.frame();
		byte[] png = File.ReadAllBytes(Directory.GetFiles(top+"/screenshots", "screen_1200x800_*.png")[0]);
		Assert.Equal(new byte[] { 137, 80, 78, 71 }, png[..4]);
		Assert.Equal(new byte[] { 0, 0, 4, 176, 0, 0, 3, 32 }, png[16..24]);
	}

	[Fact]
	public void framesMeasureRateAndGuiStyleIsSet() {
		Context ctx = Play.start(Play.install());
		Assert.True(Play.frames(() => ctx.fps1 > 0));
		ctx.setGUIStyle();
		Assert.Equal(TextAnchor.MiddleCenter, GUI.skin.GetStyle("Button").alignment);
		Assert.Equal(15, GUI.skin.GetStyle("Button").contentOffset.y);
	}
}
