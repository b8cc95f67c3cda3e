/*
 * Tests buying and run time against the stubbed billing plugin. Each test starts a Context through
 * Play, seeds GoogleIAB.account so that a product counts as paid, refunded or absent, and then
 * checks item state, run time or saved values. Tests that call Play.start twice on the same data
 * folder check what survives a restart.
 */
using UnityEngine;
using Xunit;

public class BuyingTests {
	static GooglePurchase.GooglePurchaseState paid = GooglePurchase.GooglePurchaseState.Purchased;

	[Fact]
	public void unpaidPurchaseResetsOrder() {
		Context ctx = Play.start(Play.install());
		GameItem ch46 = ctx.getGameItem(ctx.modelItems, "heli.ch46");
		ctx.purchaseItem(ch46);
		Assert.Equal(0, ch46.orderState);
		Assert.Equal(0, ch46.state);
		// payOption1 is checked only after one frame has run.
		Engine.frame();
		Assert.Equal(1, ctx.payOption1);
	}

	[Fact]
	public void paidPurchaseEnablesLocalItemAndLiftsTimeLimit() {
		Context ctx = Play.start(Play.install());
		// With the product in the account, the stub's purchaseProduct reports success.
		GoogleIAB.account["heli.ch46"] = paid;
		GameItem ch46 = ctx.getGameItem(ctx.modelItems, "heli.ch46");
		ctx.purchaseItem(ch46);
		Assert.Equal(1, ch46.state);
		Assert.Equal(11, ctx.startingContentCount);
		Engine.frame();
		Assert.Equal(0, ctx.payOption1);
	}

	[Fact]
	public void startRestoresOwnedAndTakesBackRefunded() {
		string data = Play.install();
		GoogleIAB.account["heli.ch46"] = paid;
		Context ctx = Play.start(data);
		Assert.Equal(1, ctx.getGameItem(ctx.modelItems, "heli.ch46").state);
		ctx.setRunTime(50);
		GoogleIAB.account["heli.ch46"] = GooglePurchase.GooglePurchaseState.Refunded;
		// Refunds both the item and the time product, so after the restart the item is off and the
		// run time is back to 1200, the value a fresh start shows.
		GoogleIAB.account[ctx.oneHourTime] = GooglePurchase.GooglePurchaseState.Refunded;
		ctx = Play.start(data);
		Assert.Equal(0, ctx.getGameItem(ctx.modelItems, "heli.ch46").state);
		Assert.Equal(1200, ctx.getRunTime());
	}

	[Fact]
	public void timeProductsSetRunTime() {
		Context ctx = Play.start(Play.install());
		GoogleIAB.account[ctx.oneHourTime] = paid;
		ctx.purchaseSpecialItem(ctx.oneHourTime);
		Assert.Equal(3600, ctx.getRunTime());
		// The one-hour product is consumed out of the account, while the unlimited one is still
		// there afterwards.
		Assert.Empty(GoogleIAB.account);
		GoogleIAB.account[ctx.unlimitedTime] = paid;
		ctx.purchaseSpecialItem(ctx.unlimitedTime);
		// 100000 hours in seconds, which is 360,000,000.
		Assert.Equal(100000f*3600, ctx.getRunTime());
		Assert.Single(GoogleIAB.account);
	}

	[Fact]
	public void purchasesAndRunTimeSurviveRestart() {
		string data = Play.install();
		Context ctx = Play.start(data);
		GoogleIAB.account["plane.at6"] = paid;
		ctx.purchaseItem(ctx.getGameItem(ctx.modelItems, "plane.at6"));
		// Clearing the account shows that the restored state comes from saved data, not from the
		// billing query.
		GoogleIAB.account.Clear();
		ctx.setRunTime(500);
		ctx = Play.start(data);
		Assert.Equal(1, ctx.getGameItem(ctx.modelItems, "plane.at6").state);
		Assert.Equal(500, ctx.getRunTime());
	}

	[Fact]
	public void runTimeIsSpentOnlyInFlight() {
		Context ctx = Play.start(Play.install());
		Rigidbody body = new GameObject("ModelObject").AddComponent<Rigidbody>();
		body.position = new Vector3(0, ctx.groundLevel, 0);
		ctx.mType = Context.M_HELI;
		// Worked cases: a helicopter on the ground spends nothing (1200); at height 5 it spends
		// 100 (1100); a plane on the ground moving at 2 spends 100 (1000); a boat at 0.4 spends
		// nothing.
		ctx.updateModelUse(100, body);
		Assert.Equal(1200, ctx.getRunTime());
		body.position = new Vector3(0, 5, 0);
		ctx.updateModelUse(100, body);
		Assert.Equal(1100, ctx.getRunTime());
		body.position = new Vector3(0, ctx.groundLevel, 0);
		body.velocity = new Vector3(0, 0, 2);
		ctx.mType = Context.M_PLANE;
		ctx.updateModelUse(100, body);
		Assert.Equal(1000, ctx.getRunTime());
		body.velocity = new Vector3(0, 0, 0.4f);
		ctx.mType = Context.M_BOAT;
		ctx.updateModelUse(100, body);
		Assert.Equal(1000, ctx.getRunTime());
	}

	[Fact]
	public void waitTimeCountsDownAndIsSaved() {
		Context ctx = Play.start(Play.install());
		ctx.setWaitTime(1000);
		// Scales each frame's time by 100 so that the countdown shows up in the saved uWTime
		// within a few frames.
		Time.timeScale = 100;
		Assert.True(Play.frames(() => PlayerPrefs.GetFloat("uWTime") < 1000));
		Assert.True(ctx.getWaitTime() < 1000);
	}
}
