/*
 * Each test starts a fresh install with Play.start and checks how Context matches models to
 * landscapes, steps through the item lists and builds the scene. Store items sit after the eight
 * local models, from modelItems[8] on. The place helper gives instantiateLandscape a set of plain
 * named objects to clone or remove, and the test then finds the results by name.
 */
using UnityEngine;
using Xunit;

public class SceneTests {
	[Fact]
	public void properModelAndLandscapeMatchEachOther() {
		Context ctx = Play.start(Play.install());
		ctx.curModel = Play.index(ctx.modelItems, "boat.speedboat");
		ctx.curLandscape = Play.index(ctx.landItems, "heli.land.tangamanga");
		// A speedboat on a helicopter landscape does not match, so getProperModel is expected to
		// move curModel to a helicopter.
		ctx.getProperModel();
		Assert.Equal(Context.M_HELI, ctx.getModelGameItem(ctx.curModel).mType);
		ctx.curModel = Play.index(ctx.modelItems, "boat.speedboat");
		// This time the model is kept as a boat, so the landscape must change instead, to one
		// whose landBoatFlag is 1.
		ctx.getProperLandscape();
		Assert.Equal(1, ctx.getLandGameItem(ctx.curLandscape).landBoatFlag);
		ctx.curModel = Play.index(ctx.modelItems, "plane.at6");
		ctx.curLandscape = Play.index(ctx.landItems, "heli.land.tangamanga");
		ctx.getProperLandscape();
		Assert.Equal(1, ctx.getLandGameItem(ctx.curLandscape).landPlaneFlag);
	}

	[Fact]
	public void nextAndPrevSkipWhatDoesNotShowAndWrap() {
		Context ctx = Play.start(Play.install());
		// the store items' images are not in yet (a fast server may have sent them in the first frame)
		foreach(GameItem it in ctx.modelItems[8..]) it.showState = 2;
		// With the store items hidden, heli.ch46 must be the last shown helicopter, so stepping
		// forward from it wraps to 0 and stepping back from 0 wraps to it.
		int ch46 = Play.index(ctx.modelItems, "heli.ch46");
		Assert.Equal(0, Context.getNext(ctx.modelItems, ch46, 0, Context.M_HELI));
		Assert.Equal(ch46, Context.getPrev(ctx.modelItems, 0, 0, Context.M_HELI));
	}

	[Fact]
	public void instantiateModelGivesModelContextItsTypeAndItem() {
		Context ctx = Play.start(Play.install());
		ctx.curModel = Play.index(ctx.modelItems, "plane.at6");
		ctx.instantiateModel();
		ModelContext mctx = ctx.model.GetComponent<ModelContext>();
		Assert.Equal(Context.M_PLANE, mctx.mType);
		Assert.Same(ctx.getModelGameItem(ctx.curModel), mctx.myGameItem);
		Assert.Equal(0.07f, Shadow.shift);
		// Unity names an Instantiate copy by adding "(Clone)", so the model is the only object
		// called "Prefab(Clone)".
		Assert.Same(ctx.model, GameObject.Find("Prefab(Clone)"));
	}

	/// <summary>
	/// Engine.reset runs first, then named objects are made again, so each placement starts from
	/// the same scene. GrassFloor and FloorCube are only created to be found, because the custom
	/// field is expected to remove them.
	/// </summary>
	static Context place(Context ctx, string model, string land) {
		Engine.reset();
		ctx.floorObject1 = new GameObject("Floor");
		ctx.lakeObject1 = new GameObject("Lake");
		ctx.landscapeObject1 = new GameObject("Pads");
		ctx.landscapeObject2 = new GameObject("Challenges");
		ctx.landscapeObject3 = new GameObject("Targets");
		new GameObject("GrassFloor");
		new GameObject("FloorCube");
		ctx.curModel = Play.index(ctx.modelItems, model);
		ctx.curLandscape = Play.index(ctx.landItems, land);
		ctx.instantiateLandscape();
		return ctx;
	}

	[Fact]
	public void instantiateLandscapePlacesWhatEachKindNames() {
		Context ctx = Play.start(Play.install());
		// On tangamanga the floor and challenge objects are cloned and the landscape itself is a
		// prefab clone.
		place(ctx, "heli.bladecx", "heli.land.tangamanga");
		Assert.NotNull(GameObject.Find("Floor(Clone)"));
		Assert.NotNull(GameObject.Find("Challenges(Clone)"));
		Assert.Same(ctx.landscape, GameObject.Find("Prefab(Clone)"));
		// islandfliers places no landscape object and only sets the skybox from the item's skyMat.
		place(ctx, "heli.bladecx", "heli.land.islandfliers");
		Assert.Null(ctx.landscape);
		Assert.Same(ctx.getLandGameItem(ctx.curLandscape).skyMat, RenderSettings.skybox);
		place(ctx, "boat.speedboat", "boat.land.lake");
		Assert.NotNull(GameObject.Find("ObjectsWater"));
		Assert.Equal(14, ctx.landscape.layer);
		// A boat on the track gets water objects and no floor, while a helicopter on the same
		// track gets the floor and no water.
		place(ctx, "boat.speedboat", "boat.land.track");
		Assert.NotNull(GameObject.Find("ObjectsWater"));
		Assert.Null(GameObject.Find("Floor(Clone)"));
		place(ctx, "heli.bladecx", "boat.land.track");
		Assert.NotNull(GameObject.Find("Floor(Clone)"));
		Assert.Null(GameObject.Find("ObjectsWater"));
		// The custom field uses tiles instead of the grass floor, and its object set depends on
		// the model: air objects for a helicopter, water objects for a boat.
		place(ctx, "heli.bladecx", "heli.land.customfield");
		Assert.Null(GameObject.Find("GrassFloor"));
		Assert.Null(GameObject.Find("FloorCube"));
		Assert.NotNull(GameObject.Find("TileManager(Clone)"));
		Assert.NotNull(GameObject.Find("ObjectsBase(Clone)"));
		Assert.NotNull(GameObject.Find("ObjectsAir"));
		place(ctx, "boat.speedboat", "heli.land.customfield");
		Assert.NotNull(GameObject.Find("ObjectsWater"));
		Assert.Null(GameObject.Find("ObjectsAir"));
	}
}
