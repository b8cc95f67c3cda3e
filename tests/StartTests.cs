/*
 * Checks what the first frame of a new install loads: the counts of local models and landscapes,
 * the default picks and the store items appended after them. It also checks that a run on an
 * existing data folder falls back to cached content when the content server is down. That test
 * restarts the server in a finally block so the later tests, which run one at a time, still have
 * it.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests {
	[Fact]
	public void startLoadsLocalAndStoreCatalogue() {
		Context ctx = Play.start(Play.install());
		// Eight local models and ten local landscapes, so the store items start at modelItems[8]
		// and landItems[10], indices the other tests use.
		Assert.Equal(8, Array.FindAll(ctx.modelItems, it => it.localContent == 1).Length);
		Assert.Equal(10, Array.FindAll(ctx.landItems, it => it.localContent == 1).Length);
		Assert.Equal(11, ctx.startingContentCount);
		Assert.Equal(4, Array.FindAll(ctx.modelItems, it => it.state == 1).Length);
		Assert.Equal(7, Array.FindAll(ctx.landItems, it => it.state == 1).Length);
		Assert.Equal(Context.M_HELI, ctx.getModelGameItem(ctx.curModel).mType);
		Assert.True(Context.showItem(ctx.landItems, ctx.curLandscape, 1, PurchaseMenu.landTypeStart));
		Assert.Equal(0, ctx.getLandGameItem(ctx.curLandscape).landBoatFlag);
		Assert.Equal(1, Application.loadedLevel);
		// the store items follow the local ones, the one that a local item already has pruned
		Assert.Equal(new[] { "heli.apache", "heli.blackhawk" }, Array.ConvertAll(ctx.modelItems[8..], it => it.productIdentifier));
		Assert.All(ctx.modelItems[8..], it => Assert.Equal(Context.M_HELI, it.mType));
		Assert.Equal("heli.land.canyon", ctx.landItems[10].productIdentifier);
		Assert.Equal(1, ctx.landItems[10].landHeliFlag);
	}

	[Fact]
	public void startWithServerStoppedUsesCacheAndDefaults() {
		string data = Play.install();
		Context ctx = Play.start(data);
		// The first run on this data folder has to fetch the first store image, so the second run
		// has something in its cache.
		Play.frames(() => ctx.modelItems[8].showState == 1);
		Play.server.stop();
		try {
			ctx = Play.start(data);
			Assert.Equal(11, ctx.landItems.Length);
			int apache = Play.index(ctx.modelItems, "heli.apache");
			Assert.True(Play.frames(() => ctx.modelItems[apache].showState == 1));
			// A new install with no server and no cache gets 1800, while a run with the server
			// gets 1200.
			Assert.Equal(1800, Play.start(Play.install()).getRunTime());
		} finally {
			Play.server = new ContentServer(Play.port, Play.www);
		}
	}
}
