/*
 * Checks store content through the content server. Store images download and are kept in the data
 * folder. A bought model moves from state 5 to 7 as its bundle downloads, and to 1 once it is
 * loaded on use. A missing bundle is tried again until it appears. reloadContent reports a changed
 * list only while online. The ad text and link come from the server.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StoreTests {
	[Fact]
	public void storeImagesDownloadAndAreCached() {
		string data = Play.install();
		Context ctx = Play.start(data);
		Assert.True(Play.frames(() => ctx.modelItems[8].showState == 1 && ctx.modelItems[9].showState == 1 && ctx.landItems[10].showState == 1));
		Assert.NotNull(ctx.modelItems[8].texture);
		// The cached image is named from a fixed prefix plus the product id, directly in the data
		// folder.
		Assert.True(File.Exists(data+"/cvheli2-v1.heli.apache.image.jpg"));
	}

	[Fact]
	public void boughtStoreModelDownloadsAndIsLoadedOnUse() {
		Context ctx = Play.start(Play.install());
		// The account entry is set before purchaseItem, so the purchase is seen as paid and the
		// download starts at once.
		GoogleIAB.account["heli.apache"] = GooglePurchase.GooglePurchaseState.Purchased;
		GameItem apache = ctx.getGameItem(ctx.modelItems, "heli.apache");
		ctx.purchaseItem(apache);
		Assert.Equal(5, apache.state);
		Assert.True(Play.frames(() => apache.state == 7));
		ctx.curModel = Play.index(ctx.modelItems, "heli.apache");
		ctx.instantiateModel();
		// instantiateModel loads the downloaded bundle, which sets state 1 and adds exactly one
		// entry to bundleList.
		Assert.Equal(1, apache.state);
		Assert.Single(ctx.bundleList);
		Assert.Same(apache, ctx.model.GetComponent<ModelContext>().myGameItem);
	}

	[Fact]
	public void failedContentDownloadIsTriedAgain() {
		string bundle = Play.www+"/simcontent.example/mobile/common-v1/ModelHelis/BlackHawk/model.unity3d";
		// With the bundle file moved away the download fails. The finally block moves it back even
		// if an assert throws.
		File.Move(bundle, bundle+".away");
		try {
			Context ctx = Play.start(Play.install());
			GameItem hawk = ctx.getGameItem(ctx.modelItems, "heli.blackhawk");
			hawk.state = 5;
			Play.frames(() => hawk.showState == 1);
			for(int i = 0; i < 30; i++) Engine.frame();
			// Thirty more frames still do not reach 7. Once the file is back, reaching 7 shows the
			// download is retried without any other call.
			Assert.NotEqual(7, hawk.state);
			File.Move(bundle+".away", bundle);
			Assert.True(Play.frames(() => hawk.state == 7));
		} finally {
			if(File.Exists(bundle+".away")) File.Move(bundle+".away", bundle);
		}
	}

	[Fact]
	public void reloadContentSeesChangedListsOnline() {
		string list = Play.www+"/simcontent.example/mobile/common-v1/modelsHeliANDR-V1.txt";
		Context ctx = Play.start(Play.install());
		Assert.False(ctx.reloadContent());
		File.AppendAllText(list, "heli.apache2 ModelHelis/Apache\n");
		try {
			Assert.True(ctx.reloadContent());
			Application.internetReachability = NetworkReachability.NotReachable;
			ctx.checkInternet();
			Assert.False(ctx.reloadContent());
		} finally {
			// The list is cut back to its first three lines, so this assumes the served list has
			// three lines.
			File.WriteAllLines(list, File.ReadAllLines(list)[..3]);
		}
	}

	[Fact]
	public void adTextAndRenewalTimesComeFromServer() {
		Context ctx = Play.start(Play.install());
		Assert.Equal(1200, ctx.getRunTime());
		ctx.loadAddData();
		Assert.Equal("http://simvendor.example/helicopters", ctx.addURL);
		Assert.Equal("Fly more RC helicopters with our simulator.", ctx.addText);
	}
}
