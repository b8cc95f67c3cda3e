/*
 * Holds one store item's details and loads its parts. webDownload is a coroutine that fetches the
 * item's image (kind 1) or content bundle (kind 2) from the server or from a cache file, and
 * records the result in showState or state. loadGameObject must follow a content download that
 * succeeded (state 7): it takes the bundle's main asset, registers the bundle with the Context,
 * reads the parameters and sets state 1. Parameters are numbers looked up by name, and getParamNum
 * loads them the first time it finds no table.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;

public class GameItem {
	public string productIdentifier;
	public string productLocation;
	public string title;
	public string description;
	public string formattedPrice;
	public string path;
	public float state;
	public int orderState;
	public int showState;
	public int localContent;
	public int type;
	public int level;
	public int mType;
	public int lType;
	public int landHeliFlag;
	public int landPlaneFlag;
	public int landBoatFlag;
	public int landCarFlag;
	public int landObjectInd;
	public Texture texture;
	public GameObject gobj;
	public GameObject gobj1;
	public Material skyMat;
	public string[] paramLines;
	public GameObject intObjBase;
	public GameObject intObjAir;
	public GameObject intObjWater;
	/// <summary>
	/// Stays null until loadParams has lines to parse.
	/// </summary>
	private Hashtable paramTable;
	private AssetBundle bundle;

	// params are "name value" lines; a store item gets them from the cache or the content server
	public void loadParams() {
		Context ctx = Context.getContext();
		// Lines that are already set are reused, so only the first call fetches.
		if(paramLines == null) paramLines = ctx.getFile(ctx.webAddress, ctx.appID, productIdentifier, productLocation, "params.txt", ctx.forceLoadParams);
		if(paramLines == null) {
			if(Context.debugFlag) Debug.Log("loadParams: no params for "+productIdentifier);
			return;
		}
		paramTable = new Hashtable();
		char[] chd = { ' ' };
		for(int i = 0;i < paramLines.Length;i++) {
			// Only lines of exactly two tokens with a number second are kept. For example
			// "landCarFlag 1" gives 1f, while "landCarFlag 1 2" is skipped; a repeated name keeps
			// its last value.
			string[] parts = paramLines[i].Split(chd, StringSplitOptions.RemoveEmptyEntries);
			float f;
			if(parts.Length == 2 && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f)) paramTable[parts[0]] = f;
		}
		// Items of type 2 keep this value in lType, and all others keep it in mType.
		if(type == 2) lType = (int)getParamNum("conentType", lType);
		else mType = (int)getParamNum("conentType", mType);
		// The cast truncates, so 1.9 gives 1.
		landHeliFlag = (int)getParamNum("landHeliFlag", landHeliFlag);
		landPlaneFlag = (int)getParamNum("landPlaneFlag", landPlaneFlag);
		landBoatFlag = (int)getParamNum("landBoatFlag", landBoatFlag);
		landCarFlag = (int)getParamNum("landCarFlag", landCarFlag);
		landObjectInd = (int)getParamNum("landObjectInd", landObjectInd);
	}

	public float getParamNum(string name, float def) {
		// When there are no lines, the table stays null, so every call falls back to def and tries
		// the fetch again. The calls made from loadParams cannot recurse, because the table exists
		// by then.
		if(paramTable == null) loadParams();
		if(paramTable == null || !paramTable.ContainsKey(name)) return def;
		return (float)paramTable[name];
	}

	public void loadGameObject() {
		// Needs the bundle from a successful kind-2 download; before that, bundle is null.
		gobj = (GameObject)bundle.mainAsset;
		gobj1 = gobj;
		Context.getContext().bundleList.Add(bundle);
		loadParams();
		state = 1;
	}

	// kind 1: the item's image, kind 2: its content; from the cache file where there is one
	public IEnumerator webDownload(string url, string appID, string fileName, int kind) {
		Context ctx = Context.getContext();
		// Counts downloads in flight, and it is decremented after the yield whether the download
		// fails or not.
		ctx.dStarted++;
		// For example, appID "a", item "heli.ch46" and file "icon.png" give
		// persistentDataPath/a.heli.ch46.icon.png.
		string ipath = Application.persistentDataPath + "/" + appID + "." + productIdentifier + "." + fileName;
		// With deleteCache set, the item is fetched again, and the write below overwrites the old
		// cache file.
		bool cached = !ctx.deleteCache && File.Exists(ipath);
		WWW www = null;
		if(cached) www = new WWW("file://" + ipath);
		else www = new WWW(url + "/" + productLocation + "/" + fileName);
		yield return www;
		ctx.dStarted--;
		if(www.error != null) {
			if(Context.debugFlag) Debug.Log("webDownload: "+productIdentifier+" "+fileName+" error="+www.error);
			// Only a failed content download marks state 5; a failed image download leaves
			// showState as it was.
			if(kind == 2) state = 5;
			yield break;
		}
		if(!cached) File.WriteAllBytes(ipath, www.bytes);
		if(kind == 1) {
			texture = www.texture;
			showState = 1;
		}
		if(kind == 2) {
			bundle = www.assetBundle;
			state = 7;
		}
		if(Context.debugFlag) Debug.Log("webDownload: "+productIdentifier+" "+fileName+" done");
	}
}
