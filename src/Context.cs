/*
 * Keeps the game-wide state of a Unity RC simulator. It builds the catalogue of models and
 * landscapes from bundled Resources and from web list files, tracks which items are owned through
 * PlayerPrefs, and drives Google Play in-app billing through the GoogleIAB plugin. Awake picks the
 * app variant and content URLs, then loadContent merges local and store items into modelItems and
 * landItems, queries billing and restores saved states, and Awake then chooses a starting model
 * and landscape and loads the first scene. Update runs every frame: it measures FPS, steps the
 * wind, counts purchases, starts image and bundle downloads, and spends the free play-time budget.
 * Items share numeric states: 0 not owned, 1 usable, 5 owned but waiting for download, 2
 * downloading, 3 not on sale, and 7 loaded through loadGameObject before it is instantiated.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;

/// <summary>
/// Awake marks this object DontDestroyOnLoad and stores it in the static ctx. Other scripts reach
/// this single instance through getContext.
/// </summary>
public class Context : MonoBehaviour{
	public Font font1;
	/// <summary>
	/// Index passed to getLandscapeObject, which knows only 0, 1 and 2. instantiateLandscape copies
	/// it from the landscape item's landObjectInd for helicopters.
	/// </summary>
	public int curLandobject;
	
	public bool showCloseCam = true;
	public bool showWindsock = true;	
	
	public int curSkill = 1;
	/// <summary>
	/// curWind indexes wfName through loadWind. Update starts the wind system with index 0 the
	/// first time wind is still null.
	/// </summary>
	public int curWind;
	public int selWind;

	private GameObject gameCamera = null;
	
	/// <summary>
	/// App-variant codes held in modelType. They choose the billing key, appID, list file names and
	/// ad text in Awake and initInAppPurchases. They are not the same codes as the M_ model types
	/// below.
	/// </summary>
	public static int APP_PLANE = 1;
	public static int APP_HELI = 0;
	public static int APP_ALL = 2;
	public static int APP_BOATS = 3;
	public static int APP_BOATS1 = 4;

	/// <summary>
	/// Codes for appType. With APP_FULL, loadContent unlocks a fixed set of product ids and
	/// initInAppPurchases uses the paid keys for planes and helicopters.
	/// </summary>
	public static int APP_FULL = 1;
	public static int APP_IAP = 0;

	public int modelType = APP_HELI;
	public int appType = APP_IAP;
	/// <summary>
	/// Per-session types. instantiateModel and instantiateLandscape read mType and lType from the
	/// "conentType" parameter of the current model and landscape, and gType from "gameType". mType
	/// is compared with the M_ codes, lType with the L_ codes.
	/// </summary>
	public int mType;
	public int gType;
	public int lType;

	/// <summary>
	/// Values of GameItem.mType. readGameItems derives them from the product location path of web
	/// items.
	/// </summary>
	public static int M_HELI = 1;
	public static int M_PLANE = 2;
	public static int M_BOAT = 3;
	public static int M_CAR = 4;

	/// <summary>
	/// Values for gType. instantiateLandscape maps any value of zero or below to G_DEFAULT.
	/// </summary>
	public  static int G_BALPOP1 = 1;
	public  static int G_BALPOP2 = 2;
	public  static int G_SKILL = 3;
	public static int G_DEFAULT = 0;

	/// <summary>
	/// The two *Str fields are product-id prefixes, matched at index 0 by purchaseSucceeded and
	/// purchaseRefunded. oneHourTime and unlimitedTime are PlayerPrefs keys, which initTimeUse sets
	/// equal to those prefixes.
	/// </summary>
	public string oneHourTimeStr      = "plane.runtime.onehour";
	public string unlimitedTimeStr    = "plane.runtime.ulimited";
	public string oneHourTime         = "plane.runtime.onehour";
	public string unlimitedTime       = "plane.runtime.ulimited";

	/// <summary>
	/// When specialOffer is true, buying specialOfferID unlocks every catalogue item. A
	/// specialOfferFlag of exactly 1 adds that id to the inventory query.
	/// </summary>
	public bool specialOffer = false;
	public float specialOfferFlag = 0;
	public string specialOfferID = "com.wellafen.boat2.allcontent";
	/// <summary>
	/// When true, initInAppPurchases queries no catalogue ids, and Update skips the checkAndDisable
	/// pass.
	/// </summary>
	public bool enableGameOnly = false;
	/// <summary>
	/// Counts every enableContent success. Update subtracts it from the number of owned items, so
	/// content unlocked for free does not count as bought. purchaseSucceeded takes one back off, so
	/// a real purchase does count.
	/// </summary>
	public int startingContentCount = 0;
	public float oneHourOrdered = 0;

	public int controlMode = 2;
	public int controlModeBoat = 6;
	public Texture[] texImage = new Texture[5];

	public string lName1 = "Osage Park";
	public string lName2 = "Tangamanga";
	public string lName3 = "Island Flyers";

	public string mName1 = "Blade CX";
	public string mName2 = "Twister Coast Guard";
	public string mName3 = "TRex 450";
	public string mName4 = "CH-46 Sea Knight";

	public string mDesc1 = string.Empty;
	public string mDesc2 = string.Empty;
	public string mDesc3 = string.Empty;
	public string mDesc4 = string.Empty;

	public string lDesc1 = string.Empty;
	public string lDesc2 = string.Empty;
	public string lDesc3 = string.Empty;
	/// <summary>
	/// Parallel arrays filled by bildWindNames. The same index gives the display name in wName and
	/// the wind script name in wfName.
	/// </summary>
	public string[] wName = new string[15];
	public string[] wfName = new string[15];

		
	private string currentUserId = string.Empty;
	public string purchaseID = string.Empty;
	public bool purchaseEnabled = true;
			
	public float mState1 = 1;
	
	public string mID1 = string.Empty;
	public string mID2 = string.Empty;
	public string mID3 = string.Empty;
	public string mID4 = string.Empty;
	public string lID1 = string.Empty;
	public string lID2 = string.Empty;
	public string lID3 = string.Empty;	
	public float lState1 = 1;
	
	public string sName1 = "Rates: Low";
	public string sName2 = "Rates: Medium";
	public string sName3 = "Rates: High";
			
	public string oName1 = "Training Pads";
	public string oName2 = "Landing Challenges";
	public string oName3 = "Knock Them Off";
	
	
	/// <summary>
	/// Awake sets 5 for APP_BOATS and 8 for APP_BOATS1. It also replaces the label strings below.
	/// </summary>
	public float camMode = 1;
	public string camMode1 = "Direct";
	public string camMode2 = "Smart";
	public string camMode3 = "Direct Follow";
	public string camMode4 = "Smart Follow";
	public string camMode5 = string.Empty;
	public string camMode6 = string.Empty;
	public string camMode7 = string.Empty;
	public string camMode8 = "Track Follow";
	
	public float windDir;
	public float windCoef;
	
	public float airSpeed;
	public float groundSpeed;
	public Vector3 windVect = new Vector3(0,0,1);

	public float mState2;
	public float mState3;
	public float mState4;
	public float lState2;
	public float lState3;

	/// <summary>
	/// Reference height for updateModelUse. With -1.7 a helicopter counts as flying above -1.4 and
	/// a plane above -0.7.
	/// </summary>
	public float groundLevel = -1.7f;
	public float waterLevel = -2f;
	
	public GameObject model;
	public GameObject model1;
	public GameObject model2;
	public GameObject model3;
	public GameObject model4;
	public GameObject model1C;
	public GameObject model2C;
	public GameObject model3C;
	public GameObject model4C;
	
	public GameObject landscape;
	public GameObject landscape1;
	public GameObject landscape2;
	public GameObject landscape3;
	
	public GameObject landscapeObject1;
	public GameObject landscapeObject2;
	public GameObject landscapeObject3;
	
	public GameObject lakeObject1;
	public GameObject floorObject1;
	
	public Controller ctl;
	public GameObject modelObject;
	public ModelContext mctx;
	public float crashFlag = 0;
	public bool crashTest = false;
	public GameObject mobj = null;
	public float propLevel = 0;
	
	string serverURL = "http://appcontent.example";
	public string addURL = "http://simvendor.example";
	public string addText ="We recommend our professional RC flight simulator:\n\nClearView RC Flight Simulator\n\nMore than 140 models of RC planes, helicopters and cars.\n\nBecome better pilot, start flying now!\n\nhttp://simvendor.example";
	public string clearviewAndroidURL = "market://details?id=com.wellafen.cvapp1";
	public string clearviewAppledURL = "itms-apps://itunes.apple.com/us/app/idYOUR_APP_ID";
	public int version = VER_PAID;

	/// <summary>
	/// Static switch for all guarded Debug.Log calls. Awake forces it to false, so debug output has
	/// to be turned on there.
	/// </summary>
	public static bool debugFlag = false;
	public float level;
   
	/// <summary>
	/// Scene indexes passed to Application.LoadLevel: LEVEL_START in getContext, and MENU, PLAY and
	/// PURCHASE in Awake. The group from LEVEL_HELP on reuses 4 and 5, so values from the two
	/// groups must not be compared with each other.
	/// </summary>
	public static int LEVEL_START = 0;
	public static int LEVEL_MENU = 1;
	public static int LEVEL_PLAY = 2;
	public static int LEVEL_PURCHASE = 3;
	public static int LEVEL_HOME = 4;
	public static int BOAT_LEVEL_PLAY = 5;
	
	public static int LEVEL_HELP = 4;
	public static int LEVEL_CTLMODE = 5;
	public static int LEVEL_CTLHELP = 6;
	public static int LEVEL_EXIT = 7;
	public static int LEVEL_SKILL = 8;
	public static int LEVEL_LANDOBJECTS = 9;
	public static int LEVEL_RESTRICTED = 10;
	public static int LEVEL_CAMERA = 11;
	public static int LEVEL_WEATHER = 12;
	public static int LEVEL_WEATHER1 = 13;
	public static int LEVEL_PAY = 14;
	public bool fire = false;
	public static int VER_PAID = 0;
	public static int VER_FREE_BLADECX = 1;
	public static int VER_FREE_TWISTER = 2;
	public static int VER_FREE_TREX450 = 3;
	public static int VER_FREE_C46 = 4;
	public float rotSpeed = 25;
	string appname = "app1"; 
	/// <summary>
	/// With 1, purchaseItem and purchaseSpecialItem fake a success after 2 seconds without calling
	/// billing, and checkAndDisable never marks items as not on sale. Awake sets it from test.
	/// </summary>
	private int testPurchase = 1;
	/// <summary>
	/// With 1, loadContent writes the freshly built states of all four lists back to PlayerPrefs
	/// and sets the special-offer key to 0.
	/// </summary>
	private int erasePurchases = 0;
	/// <summary>
	/// When true, getFile fetches from the web first and uses the cached copy only as a fallback.
	/// When false, the cache wins.
	/// </summary>
	public bool deleteCache = false;
	public bool forceLoadParams = false;
	
	/// <summary>
	/// modelItems and landItems are the live catalogues that loadContent rebuilds. The indexes
	/// curModel and curLandscape point into them.
	/// </summary>
	public GameItem[] modelItems;
	public GameItem[] landItems;
	public GameItem[] modelItemsDef;
	public GameItem[] landItemsDef;
	public GameItem[] modelItemsOwn;
	public GameItem[] landItemsOwn;
	public GameItem[] modelItemsStore;
	public GameItem[] landItemsStore;
	public int curModel = 0;
	public int curLandscape = 0;
	public GameItem curItem = null;

	/// <summary>
	/// Set by checkInternet. reloadContent returns false at once while it is false.
	/// </summary>
	public bool internetConnect;
	public bool internetConnectOld;
	
	private GameContext gx;
	private GameItem specialPurchase;
	
	public bool restorePurchasesFlag = true;
	
	public Hashtable price = new Hashtable();
	/// <summary>
	/// Billing keys. initInAppPurchases picks one by appType and modelType and passes it to
	/// GoogleIAB.init.
	/// </summary>
	private string keyPlaneFree = "GOOGLE_PLAY_LICENSE_KEY_PLACEHOLDER";
	private string keyPlanePaid = "GOOGLE_PLAY_LICENSE_KEY_PLACEHOLDER";
	private string keyHeliFree = "GOOGLE_PLAY_LICENSE_KEY_PLACEHOLDER";
	private string keyHeliPaid = "GOOGLE_PLAY_LICENSE_KEY_PLACEHOLDER";
	
	private string keyAllFree = "GOOGLE_PLAY_LICENSE_KEY_PLACEHOLDER";
	
	private string keyBoatFree = "GOOGLE_PLAY_LICENSE_KEY_BOATS_PLACEHOLDER";

	private string keyBoat1 = "GOOGLE_PLAY_LICENSE_KEY_BOATS1_PLACEHOLDER";

	/// <summary>
	/// Product id of the last real purchaseItem call. purchaseFailedEvent receives only an error
	/// string and uses this to reset that item's order flag.
	/// </summary>
	private string purchaseProductId = string.Empty;
	/// <summary>
	/// Store list received in saleListReceived. checkAndDisable copies titles and prices from it
	/// and marks catalogue items that are missing from it.
	/// </summary>
	private List<GameItem> saleItemsList;
	/// <summary>
	/// Maps product id to its Resources folder path, with a trailing slash. A second item with the
	/// same id is logged, and the first mapping is kept.
	/// </summary>
	public Hashtable resourceTable = null;
	private Hashtable htGameItems = new Hashtable();
	string baseAddress1 = "http://simcontent.example/mobile";
	/// <summary>
	/// Names of the web list files, chosen per variant in Awake. Each is also the suffix of its
	/// cached copy under persistentDataPath.
	/// </summary>
	string modelList = "models.txt";
	string landscapeList = "landscapes.txt";
	string versionPreffix = string.Empty;
	string baseAddress = string.Empty;
	/// <summary>
	/// baseAddress plus "/" plus appWebID under STORAGE_COMMON, otherwise plus appID. It is the
	/// root for list, desc and download requests.
	/// </summary>
	public string webAddress = string.Empty;
	public string appID = string.Empty;
	public string appWebID = string.Empty;
	/// <summary>
	/// File name requested when Update downloads the bundle of an owned web item.
	/// </summary>
	string assetName = "model.unity3d";
	/// <summary>
	/// Awake and loadContent unload every bundle here with Unload(true) before rebuilding the
	/// catalogues.
	/// </summary>
	public List<AssetBundle> bundleList = new List<AssetBundle>();
	/// <summary>
	/// local lists come from Resources and store lists from the web list files. loadContent
	/// concatenates them, local first.
	/// </summary>
	private List<GameItem> savedModList = null;
	private List<GameItem> savedLanList = null;
	private List<GameItem> storeModList = null;
	private List<GameItem> storeLanList = null;
	private List<GameItem> localModList = null;
	private List<GameItem> localLanList = null;
	/// <summary>
	/// With 1, Update runs a one-time pass over all items with checkAndDisable once the sale list
	/// has arrived.
	/// </summary>
	private int flagUnapprovedPurchases = 1;
	/// <summary>
	/// Chooses which folder webAddress uses: appWebID for STORAGE_COMMON, appID for STORAGE_OLD.
	/// </summary>
	public float storageType = STORAGE_COMMON;
	public static float STORAGE_OLD = 0;
	public static float STORAGE_COMMON = 1;

	private string savAddress;
	/// <summary>
	/// With 1, Awake switches to the amazonBoats list files and ad text. Awake sets it to 0.
	/// </summary>
	private float amazonBoatsFlag;
	public int test;
	/// <summary>
	/// With 1, Update calls demoControls each frame.
	/// </summary>
	public int demoMode;
	/// <summary>
	/// Static progress flags. loadingAllContentFinished becomes 1 only at the end of a loadContent
	/// run that threw nothing. productDataReceived goes 0, then 1 when the sale list arrives, then
	/// 2 after the checkAndDisable pass.
	/// </summary>
	public static float loadFlag;
	private static float loadingAllContentFinished;
	private static float productDataReceived;
	private int itemIndex;

	/// <summary>
	/// Averaging windows in seconds: updateInterval for computeFPS, updateInterval1 for
	/// computeFPS1.
	/// </summary>
	public float updateInterval = 3f;
	public float updateInterval1 = 1f;

	public float lakeLevelStart = -2f;
	public float lakeLevel = -2f;

	public Vector3 sectorStartPos = new Vector3(3, -1.25f, 0);
	/// <summary>
	/// Spawn position used by instantiateModel.
	/// </summary>
	Vector3 modelStartPos = new Vector3(4, -1.3f, 0);
	private static float NO_WATER = -1000f;
	/// <summary>
	/// Set in Awake before loadContent runs. The static helpers and several instance methods go
	/// through it.
	/// </summary>
	private static Context ctx;

	public static float getNOWATER() {
		return 	NO_WATER;
	}

	public GameContext getGX() {
		return gx;
	}
	
	/// <summary>
	/// Hooks the billing events, then asks for inventory on every catalogue item whose state is not
	/// 1. For example, model states 1,1,0,0,5 and land states 1,0,0 give nmod 3 and nland 2, so
	/// pids holds three model ids and then two land ids, plus specialOfferID last when
	/// specialOfferFlag is 1. Each call subscribes the handlers again. Any exception is logged only
	/// in debug mode, and the query is skipped.
	/// </summary>
	public void initInAppPurchases() {
		htGameItems = new Hashtable();
		try {

			GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

			// A variant not listed below keeps this initial value. APP_FULL has keys only for
			// planes and helicopters.
			string skey = "GOOGLE_PLAY_LICENSE_KEY_PLACEHOLDER";

			if(appType == APP_IAP ){
				if(modelType == APP_PLANE){
					skey= keyPlaneFree;
				}
				if(modelType == APP_HELI){
					skey= keyHeliFree;
				}
				if(modelType == APP_ALL){
					skey= keyAllFree;
				}
				if(modelType == APP_BOATS){
					skey= keyBoatFree;
				}
				if(modelType == APP_BOATS1){
					skey= keyBoat1;
				}
			}
			if(appType == APP_FULL ){
				if(modelType == APP_PLANE){
					skey= keyPlanePaid;
				}
				if(modelType == APP_HELI){
					skey= keyHeliPaid;
				}
			}			
			// init it up front so we can start processing purchases immediately
			GoogleIAB.init( skey );

			if(debugFlag) Debug.Log("init iapp purchase");
			// Two passes: first count the items that need a query, then record their indexes in mi
			// and li, so the array sizes are known before they are filled.
			int nmod = 0;
			int nland = 0;
			for (int i = 0; i < modelItems.Length; i++) {
				if (modelItems[i].state != 1) nmod++;
			}
			for (int i = 0; i < landItems.Length; i++) {
				if(landItems[i].state !=1) nland++;
			}
			int[] mi = null;
			int[] li = null;

			if( nmod > 0) mi = new int[nmod];
			if(nland > 0) li = new int[nland];

			int k =0;
			if(nmod > 0) {
				for (int i = 0; i < modelItems.Length; i++) {
					if (modelItems[i].state != 1){
						mi[k] = i;
						k++;
					}
				}
			}
			k = 0;
			if(nland > 0) {
				for (int i = 0; i < landItems.Length; i++) {
					if(landItems[i].state !=1){
						li[k] = i;
						k++;
					}
				}
			}
			// Cleared after the index arrays are built, so pids gets no catalogue ids and holds at
			// most the special offer id.
			if(enableGameOnly){
				nmod = 0;
				nland = 0;
			}
			int sp = 0;
			if(specialOfferFlag == 1) {
				sp = 1;
			}
			// Layout of pids: indexes 0 to nmod-1 are models, the next nland are landscapes, and
			// the special offer takes the last slot.
			string[] pids = new string[nmod+nland+sp];

			if(nmod > 0) {
				for (int i = 0; i < nmod; i++) {
					pids[i] = modelItems[mi[i]].productIdentifier;
				}
			}
			if(nland > 0) {
				for (int i = nmod; i < nmod+nland; i++) {
					pids [i] = landItems [li [i - nmod]].productIdentifier;
				}			
			}
			if(specialOfferFlag == 1) {
				pids [nmod + nland + sp-1] = specialOfferID;
			}

			for(int i = 0;i < pids.Length;i++)
				if(debugFlag) Debug.Log("*** req product data for prod "+pids[i]);
			
			// The answer arrives in queryInventorySucceededEvent or queryInventoryFailedEvent.
			GoogleIAB.queryInventory(pids);
		}
		catch(Exception e) {
			if(debugFlag) Debug.Log("initAppPurchases: exception "+e.Message);
		}
	}

	/// <summary>
	/// Sets orderState to 1 (order in progress). enableContent, resetOrderFlag and disableContent
	/// clear it again. In test mode a coroutine reports success after 2 seconds. Otherwise Google
	/// Play billing is called, and the result comes back through purchaseSucceededEvent or
	/// purchaseFailedEvent.
	/// </summary>
	public void purchaseItem(GameItem item) {
		if(item == null) return;
		if(debugFlag) Debug.Log("Purchase Menu: preparing to purchase product: "+item.productIdentifier+" test="+testPurchase);
		item.orderState = 1;
		if (testPurchase == 1) {
			StartCoroutine (testOrderWait (2.0f, item));
		}
		if (testPurchase == 0) {
			if(debugFlag) Debug.Log("Purchase Menu: preparing to purchase product: "+item.productIdentifier);
			purchaseProductId = item.productIdentifier;
			GoogleIAB.purchaseProduct( item.productIdentifier );
			Debug.Log("purchase item "+item.productIdentifier);
		}
	}
	/// <summary>
	/// For ids that may not be in the catalogues, such as run-time products and the special offer.
	/// It sets no orderState and does not record purchaseProductId, so purchaseFailedEvent has
	/// nothing to reset for these.
	/// </summary>
	public void purchaseSpecialItem(string prodId) {
		if(prodId == null )return;
		if(debugFlag) Debug.Log("Purchase Menu: preparing to purchase product: "+prodId+" test="+testPurchase);
		if (testPurchase == 1) {
			StartCoroutine (testOrderWait1 (2.0f, prodId));
		}
		if (testPurchase == 0) {
			if(debugFlag) Debug.Log("Purchase Menu: preparing to purchase product: "+prodId);
			GoogleIAB.purchaseProduct( prodId );
			Debug.Log("purchase item "+prodId);
		}
	}
	/// <summary>
	/// Consuming a Google Play product lets it be bought again. purchaseSucceeded calls this for
	/// the one-hour product only.
	/// </summary>
	public void consumeSpecialItem(string pid) {
		if(debugFlag) Debug.Log("Consume item: "+pid);
		GoogleIAB.consumeProduct( pid );
		Debug.Log("consume item "+pid);
	}
	private IEnumerator testOrderWait(float f, GameItem item) {
		yield return new WaitForSeconds (f);
		purchaseSucceeded (item.productIdentifier);
	}
	private IEnumerator testOrderWait1(float f, string prodId) {
		yield return new WaitForSeconds (f);
		purchaseSucceeded (prodId);
	}

	public void productListReceived(Hashtable htGameItems) {
	}
	
	/// <summary>
	/// Has three paths. A time product sets the run time; the one-hour product replaces the
	/// remaining time with 3600 s rather than adding to it, and unlimited sets 100000 hours. The
	/// special offer unlocks everything and returns. A catalogue item is unlocked only from state
	/// 0. Inventory replays arrive after loadPurchases has restored states, so items already owned
	/// return early and are not counted twice.
	/// </summary>
	public void purchaseSucceeded(string pid) {
		
		if(pid.IndexOf(oneHourTimeStr) == 0) { setRunTime(3600);PlayerPrefs.SetFloat(oneHourTime, 1f);consumeSpecialItem(pid);} 
		else if(pid.IndexOf(unlimitedTimeStr) == 0) { setRunTime(100000*3600);PlayerPrefs.SetFloat(unlimitedTime, 1f); } 
		
		// The model loop promotes only state-0 items, while the land loop forces every landscape
		// to 1. Then enableContent sets both to 1 anyway and raises startingContentCount once per
		// item.
		if(specialOffer && pid.Equals(specialOfferID)){
			for (int i = 0; i < modelItems.Length; i++) {
				if(modelItems[i].state == 0) modelItems[i].state = 1;
				enableContent (modelItems, modelItems [i].productIdentifier);
			}
			for (int i = 0; i < landItems.Length; i++) {
				landItems[i].state = 1;
				enableContent (landItems, landItems [i].productIdentifier);
			}
			PlayerPrefs.SetFloat (specialOfferID, 1f);
			specialOffer = false;
			return;
		}
		if(pid == null) {
			return;
		}
		if(debugFlag) Debug.Log("####### purchaseSucceededEvent: "+pid);
		GameItem item = null;
		item = getGameItem (modelItems, pid);
		if (item == null) item = getGameItem (landItems, pid);
		if (item == null) {
			return;
		}
		// States 1, 2, 3 and 5 all return here. So does 7, since any value above 0 returns.
		if(item.state > 0) return;
		ctx.enableContent(ctx.modelItems, item.productIdentifier);
		ctx.enableContent(ctx.landItems, item.productIdentifier);
		// Web items go to state 5, which queues their bundle download in Update. Bundled items
		// (localContent 1) are usable at once.
		item.orderState=0;
		item.state = 5;
		if(item.localContent == 1){
			item.state = 1;
		}
		// Cancels the increment enableContent made for this item. With one matching entry the
		// count ends unchanged, so the item counts as purchased in Update's totalPurchased.
		startingContentCount--;
		if(debugFlag) Debug.Log("purchase completed for "+item.productIdentifier);
	}

	/// <summary>
	/// Waits 2 seconds, then clears the order flag and unlocks the item in both catalogues.
	/// </summary>
	IEnumerator Download(GameItem item) {
		yield return new WaitForSeconds (2.0f);
		if(debugFlag) Debug.Log("####### 222 purchaseDownloadCompleted: "+item.productIdentifier);
		item.orderState=0;
		enableContent (modelItems, item.productIdentifier);
		enableContent (landItems, item.productIdentifier);

	}
	
	
	/// <summary>
	/// With a null pid, every order flag in both catalogues is cleared. With a pid and a null err,
	/// only that product's flag is cleared. With both given, only oneHourOrdered is reset.
	/// purchaseFailed passes its error through, so it lands in that last case whenever it has error
	/// text.
	/// </summary>
	public void purchaseCancelled(string pid, string err) {
		oneHourOrdered = 0;
		if(pid == null) {
			resetOrderFlag(modelItems);
			resetOrderFlag(landItems);
			if(pid == null) {
				return;
			}
		}
		if(err == null) {
			if(pid == null) {
				return;
			}
			if(debugFlag) Debug.Log("####### purchaseCancelledEvent: "+pid);
			resetOrderFlag(modelItems, pid);
			resetOrderFlag(landItems, pid);
		}
	}
	public void purchaseFailed(string pid, string err) {
		purchaseCancelled(pid, err);
	}

	/// <summary>
	/// Sets matching catalogue items back to state 0 and saves that. For time products, the saved
	/// run time is wiped, so the next initTimeUse grants the initial budget, and the product key is
	/// set to -999.
	/// </summary>
	public void purchaseRefunded(string pid) {
		if(debugFlag) Debug.Log("####### purchaseRefundedEvent: "+pid);
		disableContent(modelItems, pid);
		disableContent(landItems, pid);
		if(pid.IndexOf(oneHourTimeStr) == 0)  {
			clearRunTime();
			PlayerPrefs.SetFloat(oneHourTime, -999f);
		} else if(pid.IndexOf(unlimitedTimeStr) == 0)  {
			clearRunTime();
			PlayerPrefs.SetFloat(unlimitedTime, -999f);
		}
	}
	/// <summary>
	/// Clears the in-progress flag on every item. It does nothing on a null array.
	/// </summary>
	public void resetOrderFlag(GameItem[] it) {
		if(it == null) {
			return;
		}
		for(int i = 0; i < it.Length; i++) {
			it[i].orderState = 0;
		}
	}
	public void resetOrderFlag(GameItem[] it, string id) {
		if(it == null) {
			return;
		}
		for(int i = 0; i < it.Length; i++) {
			if(it[i].productIdentifier == id) {
				it[i].orderState = 0;
			}
		}
	}
	/// <summary>
	/// Every entry with this id is set to state 0, and the 0 is written under its product id key.
	/// </summary>
	public void disableContent(GameItem[] it, string id) {
		if(it == null) {
			return;
		}
		for(int i = 0; i < it.Length; i++) {
			if(it[i].productIdentifier == id) {
				it[i].state = 0;
				it[i].orderState = 0;
				PlayerPrefs.SetFloat(it[i].productIdentifier, it[i].state);
			}
		}
	}
	/// <summary>
	/// Makes a single item usable and persists state 1 under its product id. loadContent calls this
	/// directly for free content, and startingContentCount rises so those items are not counted as
	/// bought. A null item is ignored, which lets callers pass a getGameItem result that may be
	/// missing.
	/// </summary>
	public void enableContent(GameItem it){
		if(debugFlag) Debug.Log("enableContent");
		if(it == null) {
			return;
		}
		it.state = 1;
		it.orderState = 0;
		PlayerPrefs.SetFloat(it.productIdentifier, it.state);
		startingContentCount++;
		if(debugFlag) Debug.Log("Content Enabled for " + it.productIdentifier);
	}
	/// <summary>
	/// Unlocks every entry with this id. It raises startingContentCount once per match, so a
	/// duplicated id counts twice.
	/// </summary>
	public void enableContent(GameItem[] it, string id) {
		if(debugFlag) Debug.Log("enableContent");
		if(it == null) {
			return;
		}
		for(int i = 0; i < it.Length; i++) {
			if(it[i].productIdentifier == id) {
				it[i].state = 1;
				it[i].orderState = 0;
				PlayerPrefs.SetFloat(it[i].productIdentifier, it[i].state);
				startingContentCount++;
				if(debugFlag) Debug.Log("Content Enabled for " + id);
			}
		}
	}
	/// <summary>
	/// Returns the first item whose id equals id by string value, or null when none matches or the
	/// array is null.
	/// </summary>
	public GameItem getGameItem(GameItem[] it, string id) {
		if(it == null) {
			return null;
		}
		for(int i = 0; i < it.Length; i++) {
			if(it[i].productIdentifier == id) {
				return it[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Writes 111 under a fixed key unless that value is already stored.
	/// </summary>
	public void restorePurchases() {
		string rid = "com.wellafen.cvplane2"; 
		float key = 111f;
		float val = PlayerPrefs.GetFloat(rid);
		if(val != key) PlayerPrefs.SetFloat(rid, key);
	}

	/// <summary>
	/// PlayerPrefs.GetFloat returns 0 for a missing key, so items never saved load as not owned. An
	/// owned web item (state 1, localContent 0) becomes 5, so Update downloads its bundle again on
	/// each launch.
	/// </summary>
	public void loadPurchases(GameItem[] it) {
		if(it == null) {
			return;
		}
		for(int i = 0; i < it.Length; i++) {
			it [i].state = PlayerPrefs.GetFloat (it [i].productIdentifier);

			if (it [i].state == 1 && it [i].localContent == 0) {
				it [i].state = 5;
			}
			if(debugFlag) Debug.Log ("loadPurchases: id=" + it [i].productIdentifier + " state=" + it [i].state);
		}
	}
	/// <summary>
	/// Writes each item's current state under its product id, with no filtering.
	/// </summary>
	public void savePurchases(GameItem[] it) {
		if(it == null) {
			return;
		}
		for(int i = 0; i < it.Length; i++) {
			PlayerPrefs.SetFloat(it[i].productIdentifier, it[i].state);
			if(debugFlag) Debug.Log ("savePurchases: id=" + it [i].productIdentifier + " state=" + it [i].state);
		}
	}

	/// <summary>
	/// Setting productDataReceived to 1 lets Update run its one-time checkAndDisable pass.
	/// </summary>
	private void saleListReceived(List<GameItem> list) {
		saleItemsList = list;
		productDataReceived = 1;
	}

	private void billingSupportedEvent() {
		Debug.Log("billingSupportedEvent");
	}
	
	private void billingNotSupportedEvent( string error ) {
		Debug.Log("billingNotSupportedEvent: " + error);
	}
	
	/// <summary>
	/// Replays every purchase Google Play reports: Purchased goes to purchaseSucceeded, Refunded to
	/// purchaseRefunded, and other states are ignored. The sku list is only logged.
	/// </summary>
	private void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus ) {
		Debug.Log( string.Format("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count ));
		foreach( var item in purchases){
			if(item.purchaseState == GooglePurchase.GooglePurchaseState.Purchased){
				Debug.Log("Will call purchaseSucceeded");
				purchaseSucceeded(item.productId);			
			}
			else if(item.purchaseState == GooglePurchase.GooglePurchaseState.Refunded){
				Debug.Log("Will call purchaseRefunded");				
				purchaseRefunded(item.productId);			
			}
			else {
				Debug.Log("No Action");				
			}
		}
		Debug.Log("Product ID list start");
		foreach(var item in skus){
			Debug.Log(item.productId +" sky productId="+item.productId);
		}
		Debug.Log("Product ID list end");
	}
	
	private void queryInventoryFailedEvent( string error ) {
		Debug.Log("queryInventoryFailedEvent: " + error);
	}
	
	private void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature ) {
		Debug.Log("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
	}
	/// <summary>
	/// Sends a Purchased result to purchaseSucceeded and a Refunded one to purchaseRefunded. Any
	/// other state counts as a cancellation, with a null error so the item's order flag is cleared.
	/// </summary>
	private void purchaseSucceededEvent( GooglePurchase purchase ) {
		Debug.Log("purchaseSucceededEvent: " + purchase.productId + " state="+purchase.purchaseState);
		if(purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased){
			Debug.Log("Will call purchaseSucceeded");
			purchaseSucceeded(purchase.productId);			
		}
		else if(purchase.purchaseState == GooglePurchase.GooglePurchaseState.Refunded)
		{
			
			Debug.Log("Will call purchaseRefunded");				
			purchaseRefunded(purchase.productId);			
		}
		else{

			Debug.Log("Will call purchaseCancelled");				
			purchaseCancelled(purchase.productId, null);						
		}
	}
	
	/// <summary>
	/// The event gives no product id, so the last id from purchaseItem is used. It is then cleared
	/// so a later failure cannot reset it again.
	/// </summary>
	private void purchaseFailedEvent( string error ) {
		Debug.Log("purchaseFailedEvent: " + error);
		if(purchaseProductId != string.Empty) purchaseCancelled(purchaseProductId, null);
		purchaseProductId = string.Empty;
	}

	private void consumePurchaseSucceededEvent( GooglePurchase purchase ) {
		Debug.Log("consumePurchaseSucceededEvent: " + purchase);
	}
	
	private void consumePurchaseFailedEvent( string error ) {
		Debug.Log("consumePurchaseFailedEvent: " + error);
	}

	/// <summary>
	/// Maps an index to a Resources folder, for example i = 3 with type 2 gives "Landscape3". Any
	/// type other than 1 or 2 returns null.
	/// </summary>
	public GameItem loadResource(int i, int type) {
		string respath = "none";
		
		if(type == 1) respath = "Model"+i;
		else if(type == 2) respath = "Landscape"+i;
		else {
			if(debugFlag) Debug.Log("loadResource for "+respath+" type="+type+" - invalid type");
			return null;
		}
		return loadResource(respath, type);
	}
	/// <summary>
	/// Builds a bundled item from a Resources folder. It returns null when desc (at least three
	/// lines: title, description, price), productId, image or params is missing, or when a model
	/// (type 1) has no prefab. The crashed prefab falls back to the normal one, and the sky
	/// material and extra object prefabs are optional.
	/// </summary>
	public GameItem loadResource(string name, int type) {
		GameItem gi = new GameItem();
		gi.path = name;
		// The trailing slash turns later lookups into sub-paths, so "Model3" reads "Model3/desc",
		// "Model3/Prefab" and so on.
		name += "/";
		if(resourceTable == null) resourceTable = new Hashtable();
		if(debugFlag) Debug.Log("loadResource for "+name+"desc");
		string[] desc = readResourceText(name+"desc");
		if(desc == null) {
			if(debugFlag) Debug.Log("111 loadResource for "+name+" desc missing");
			return null;
		}
		if(debugFlag) Debug.Log("loaded");
		if(desc.Length < 3) {
			if(debugFlag) Debug.Log("loadResource for "+name+" desc less than 3 lines");
			return null;
		}
		
		string[] pid =  readResourceText(name+"productId");
		if(pid == null) {
			if(debugFlag) Debug.Log("loadResource for "+name+" productId missing");
			return null;
		}
		
		gi.productIdentifier = pid[0];	
		gi.title = desc[0];
		gi.description = desc[1];
		gi.formattedPrice = desc[2];
		// Bundled items start usable and visible. loadContent then resets their states and enables
		// only chosen ones.
		gi.state = 1;
		gi.showState = 1;
		gi.localContent = 1;
		gi.texture = readResourceImage(name+"image");
		if(gi.texture == null) {
			if(debugFlag) Debug.Log("loadResource for "+name+" image missing");
			return null;
		}
		gi.type = type;
		gi.gobj = (GameObject)Resources.Load (name + "Prefab");
		if (gi.gobj == null) {
			if(debugFlag) Debug.Log("loadResource for "+name+" prefab missing");
			if (type == 1)return null;
		}
		
		gi.gobj1 = (GameObject)Resources.Load (name + "PrefabCrashed");
		if (gi.gobj1 == null) {
			gi.gobj1 = gi.gobj;
		}
		gi.skyMat = readResourceMaterial(name+"SkyMat");
		if(gi.skyMat == null && debugFlag) Debug.Log("loadResource for "+name+" image missing");
		gi.paramLines = readResourceText(name+"params");
		if(gi.paramLines == null) {
			if(debugFlag) Debug.Log("loadResource for "+name+" params missing");
			return null;
		}
		// The params are copied to persistentDataPath as appID.productId.params.txt before
		// gi.loadParams runs.
		string ipath = UnityEngine.Application.persistentDataPath +"/"+ appID+"."+gi.productIdentifier;
		writeFileLines(ipath+".params.txt", gi.paramLines);
		gi.loadParams();
		gi.intObjBase = (GameObject)Resources.Load (name + "ObjectsBase");
		if (gi.intObjBase == null && debugFlag) {
			Debug.Log("loadResource for "+name+" ObjectBase not found");
		}
		gi.intObjAir = (GameObject)Resources.Load (name + "ObjectsAir");
		if (gi.intObjAir == null && debugFlag) {
			Debug.Log("loadResource for "+name+" ObjectAir not found");
		}
		gi.intObjWater = (GameObject)Resources.Load (name + "ObjectsWater");
		if (gi.intObjWater == null && debugFlag) {
		   Debug.Log("loadResource for "+name+" ObjectWater not found");
		}
		
		try {
			// Hashtable.Add throws on a duplicate key. The catch keeps the first folder for that
			// id and still returns the new item.
			resourceTable.Add(gi.productIdentifier, name);
		} catch(Exception  ) {
			Debug.Log("************* duplicate product id "+gi.productIdentifier+ " for name " + name);
		}
		return gi;
	}

	/// <summary>
	/// Same as the next overload, with the cache rule taken from ctx.deleteCache.
	/// </summary>
	public string[] getFile(string url, string appID, string prodId, string prodLoc, string listname) {
		return getFile (url, appID, prodId, prodLoc, listname, ctx.deleteCache);
	}

	/// <summary>
	/// Empty prodId or prodLoc counts as null. The cache file is
	/// persistentDataPath/appID[.prodId].listname and the URL is url[/prodLoc]/listname; with
	/// prodId "p", prodLoc "Dir/p" and listname "desc.txt", that gives
	/// "&lt;root&gt;/Dir/p/desc.txt" cached as "&lt;appID&gt;.p.desc.txt". With delcache, the web
	/// copy wins and refreshes the cache. Without it, the web is read only when no cached copy
	/// exists. Any exception gives null.
	/// </summary>
	public string[] getFile(string url, string appID, string prodId, string prodLoc, string listname, bool delcache) {
		if(debugFlag) Debug.Log("getFile: "+url+" appID="+appID+" prodId="+prodId+" prodLoc="+prodLoc+" name="+listname);
		string sprodId = string.Empty;
		string sprodLoc = string.Empty;
		if(prodId != null && prodId.Length == 0) prodId = null;
		if(prodLoc != null && prodLoc.Length == 0) prodLoc = null;
		if(prodId != null) sprodId = "."+prodId;
		if(prodLoc != null) sprodLoc = "/"+prodLoc;	
		appID = appID+sprodId;
		url = url+sprodLoc;
		string[] lines = null;
		try {
			string ipath = UnityEngine.Application.persistentDataPath +"/"+ appID;
			if(delcache) {
				lines = readWebFileLines(url + "/" + listname);
				if(lines == null) {
					lines = readFileLines(ipath + "."+listname);
				} else {
					writeFileLines(ipath + "."+listname, lines);
				}
			} else {
				lines = readFileLines(ipath + "."+listname);	
				if(lines == null) {
					lines = readWebFileLines(url + "/"+listname);
					writeFileLines(ipath + "."+listname, lines);
				}
			}
			if(lines == null && debugFlag) Debug.Log("getFile: "+url+"/"+listname+" is NULL");
			if(lines != null && debugFlag) Debug.Log("getFile: "+url+"/"+listname+" #lines="+lines.Length);			
			return lines;
		}
		catch(Exception ex) {
			if(debugFlag) Debug.Log("file "+url+"/"+listname+" exeption="+ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Always fetches the list file fresh (delcache true), then reads each product's desc.txt under
	/// the usual cache rule. A line may be "prodId prodLoc" or a single token used for both. Only
	/// products whose desc has at least three lines are added. Any exception makes the whole result
	/// null.
	/// </summary>
	private List<GameItem> readGameItems(string url, string appID, string listname) {
		try {
			List<GameItem> list = new List<GameItem> ();
			string[] lines = null;

			lines = getFile (url, appID, string.Empty, string.Empty, listname, true);

			if(lines != null) {
				for(int i = 0;i < lines.Length;i++) {
					if(debugFlag) Debug.Log("readGameItems: content name="+ lines[i]);
					string[] desc = null;
					string prodId = null;
					string prodLoc = null;
					string[] twoe = geTwoEntries(lines[i]);
					if(twoe == null) {
						if(debugFlag) Debug.Log("readGameItems: prodId=prodLoc=" + lines[i]);
						prodId = lines[i];
						prodLoc = lines[i];
					}
					else {
						prodId = twoe[0];
						prodLoc = twoe[1];
						if(debugFlag) Debug.Log("readGameItems: prodId=" + prodId+" prodLoc="+prodLoc);
					}

					if(ctx.storageType == STORAGE_COMMON && prodLoc == null && debugFlag)
						Debug.Log("readGameItems: Context.STORAGE_COMMON - content location missing for name=" + lines [i]);
					desc = getFile (url, appID, prodId, prodLoc, "desc.txt", ctx.deleteCache);

					if(desc != null && desc.Length >= 3) {

						GameItem item = new GameItem();
						item.productIdentifier = prodId;
						item.productLocation = prodLoc;
						item.title = desc[0];
						item.description = desc[1];
						item.formattedPrice = desc[2];
						// The type comes from a substring of the location, so a location with none
						// of these markers leaves mType at its default. Every landscape from the
						// web is marked for helicopters and planes but not boats.
						if(item.productLocation.Contains("ModelHelis")) item.mType = M_HELI;
						if(item.productLocation.Contains("ModelPlanes")) item.mType = M_PLANE;
						if(item.productLocation.Contains("ModelBoats")) item.mType = M_BOAT;
						if(item.productLocation.Contains("Landscapes")) {
							item.landHeliFlag = 1;
							item.landPlaneFlag = 1;
							item.landBoatFlag = 0;
						}
						list.Add(item);
						if(debugFlag) Debug.Log("readGameItems: *** Adding prodId=" + prodId + " prodLoc=" + prodLoc);
					}
				}
			}
			
			if(list != null && debugFlag) Debug.Log("readGameItems list items="+list.Count);
			if(list == null && debugFlag) Debug.Log("readGameItems list IS NULL");
			return list;
		}
		catch(Exception) {
			return null;
		}
	}

	/// <summary>
	/// Trims the line and splits on runs of spaces. "a  b" gives ["a","b"], while "a" or "a b c"
	/// give null, which the caller reads as a single-token line.
	/// </summary>
	private string[] geTwoEntries(string line) {
		try {
			line = line.Trim ();
			if (line.Length == 0)
				return null;
			char[] chd = { ' ' };
			string[] parts = line.Split (chd, System.StringSplitOptions.RemoveEmptyEntries);
			if (parts == null)
				return null;
			if (parts.Length != 2)
				return null;
			return parts;
		}
		catch(Exception) {
			return null;
		}
	}

	/// <summary>
	/// Concatenates the three lists in order local, def, store, and a null list adds nothing.
	/// Example: 3 local, def null and 4 store give endlGameItems = 3, endlGameItems1 = 3,
	/// endlGameItems2 = 7, so slots 0 to 2 are local and slots 3 to 6 are store[0..3].
	/// </summary>
	private GameItem[] buildGameItems(List<GameItem> localMod, List<GameItem> defMod, List<GameItem> storeMod) {
		GameItem[] localGameItems = null;
		GameItem[] defGameItems = null;
		GameItem[] storeGameItems = null;
		if(localMod != null) localGameItems = localMod.ToArray ();
		if(defMod != null) defGameItems = defMod.ToArray ();
		if(storeMod != null) storeGameItems = storeMod.ToArray ();

		int totalLength = 0;
		int endlGameItems = 0;
		int endlGameItems1 = 0;
		int endlGameItems2 = 0;
		if(localGameItems != null) {
			totalLength = totalLength + localGameItems.Length;
			endlGameItems = totalLength;
		}
		if(defGameItems != null) {
			totalLength = totalLength + defGameItems.Length;
			endlGameItems1 = totalLength;
		} else {
			endlGameItems1 = totalLength;
		}
		if(storeGameItems != null) {
			totalLength = totalLength + storeGameItems.Length;
			endlGameItems2 = totalLength;
		} else {
			endlGameItems2 = totalLength;
		}
		
		GameItem[] testGameItems = new GameItem[totalLength];
		for(int i = 0;i < totalLength;i++) {
			if(i < endlGameItems) testGameItems[i]  = localGameItems[i];
			if(i >= endlGameItems && i < endlGameItems1)  testGameItems[i] = defGameItems[i - endlGameItems];
			if(i >= endlGameItems1 && i < endlGameItems2) testGameItems[i] = storeGameItems[i - endlGameItems1];
		}
		return testGameItems;
	}

	/// <summary>
	/// Removes from pruned every item whose product id also appears in orig, so a web entry
	/// repeating bundled content is dropped and the bundled item wins. It loops over an array copy,
	/// so removing from the list inside the loop is allowed.
	/// </summary>
	private void prune(List<GameItem> orig, List<GameItem> pruned) {
		if(pruned == null) return;
		if(orig == null) return;
		GameItem[] prunedA = pruned.ToArray();
		if(prunedA == null) return;
		foreach(GameItem items in orig){
			for(int i = 0;i < prunedA.Length;i++) {
				if(items.productIdentifier == prunedA[i].productIdentifier){
					pruned.Remove(prunedA[i]);
				}
			}
		}
	}
	
	/// <summary>
	/// A null array is ignored and IO errors are swallowed, so callers never learn whether the
	/// cache was written.
	/// </summary>
	private void writeFileLines(string name, string[] lines) {
		if(lines == null) return;
		try {
			System.IO.File.WriteAllLines(name, lines);
		}
		catch(System.Exception ) {
		}
	}

	/// <summary>
	/// Returns null for a missing or unreadable file, which getFile treats as "no cached copy".
	/// </summary>
	private string[] readFileLines(string url) {
		if(debugFlag) Debug.Log("readFileLines: "+url);
		try {
			string[] lines = System.IO.File.ReadAllLines(url);
			return lines;
		}
		catch(System.Exception ) {
			if(debugFlag) Debug.Log("readFileLines: NOT FOUND: "+url);
			return null;
		}
	}

	/// <summary>
	/// Counts both Wi-Fi/LAN and carrier data as connected. Any exception counts as offline.
	/// </summary>
	public void checkInternet() {
		try {
			bool cf = false;
			// the device is connected to Wifi network 
			if(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) cf = true;
			// network data service is using to connect
			if(Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) cf = true;
			internetConnect = cf;
		}
		catch(System.Exception ) {
			internetConnect = false;
		}
	}

	/// <summary>
	/// Reads the whole URL on the calling thread, so it blocks the frame until it finishes. Empty
	/// lines are dropped. A file with no non-empty lines, or any error, gives null.
	/// </summary>
	private string[] readWebFileLines(string url) {
		if(debugFlag) Debug.Log("readWebFileLines: "+url);
		StreamReader sr = null;
		try {
			List<string > list = new List<string>();
			WebClient wc = new WebClient();
			Stream webStream = wc.OpenRead(url);
			sr = new System.IO.StreamReader(webStream);
			string line;
			while((line = sr.ReadLine()) != null) {
				if(line.Length > 0) list.Add(line);
			}
			sr.Close();
			if(list.Count == 0) {
				return null;
			}
			string[] lines = list.ToArray();
			return lines;
		}
		catch(Exception ex) {
			if(debugFlag) Debug.Log("readWebFDileLines error: "+ex.Message);
			if(sr != null) sr.Close();
			return null;
		}
	}

	/// <summary>
	/// Unlike the web reader, this keeps empty lines. It returns null only when the TextAsset is
	/// missing or has no lines at all.
	/// </summary>
	public string[] readResourceText(string respath) {
		StringReader r = null;
		List<string> lines = new List<string>();
		TextAsset tasset = (TextAsset)Resources.Load(respath, typeof(TextAsset));
		if(tasset == null) {
			return null;
		}
		r = new StringReader(tasset.text);
		if(r == null) {
			return null;
		}
		string line;
		while((line = r.ReadLine()) != null) {
			lines.Add(line);
		}
		if(lines.Count == 0) {
			return null;
		}
		string[] glines = lines.ToArray();
		return glines;
	}
	/// <summary>
	/// The cast throws if the asset at that path is not a Texture2D. That is caught, so a wrong
	/// asset type counts as missing.
	/// </summary>
	private Texture readResourceImage(string respath) {
		Texture tex = null;
		try {
			tex = (Texture2D)Resources.Load(respath);
		}
		catch(System.Exception ) {
			return null;
		}
		return tex;
	}

	/// <summary>
	/// An asset of another type fails the cast and comes back as null, just like a missing one.
	/// </summary>
	private Material readResourceMaterial(string respath) {
		Material mat = null;
		try {
			mat = (Material)Resources.Load(respath);
		} catch(System.Exception ) {
			return null;
		}
		return mat;
	}

	/// <summary>
	/// Both arrays are rebuilt with 15 entries. loadWind loads the wind script named at the same
	/// index.
	/// </summary>
	public void bildWindNames() {
		wName = new string[15];
		wName[0]="No Wind";
		wName[1]="Gusty Day 1";
		wName[2]="Gusty Day 2";
		wName[3]="Gusty Day 3";
		wName[4]="Gusty Day 4";
		wName[5]="Windy Day 1";
		wName[6]="Windy Day 2";
		wName[7]="Windy Day 3";
		wName[8]="Windy Day 4";
		wName[9]="Summer Day 1";
		wName[10]="Summer Day 2";
		wName[11]="Summer Day 3";
		wName[12]="Summer Day 4";
		wName[13]="Steady Wind";
		wName[14]="Steady Updraft";
		wfName = new string[15];
		wfName[0]="DeadCalm";
		wfName[1]="GustyDay1";
		wfName[2]="GustyDay2";
		wfName[3]="GustyDay3";
		wfName[4]="GustyDay4";
		wfName[5]="WindyDay1";
		wfName[6]="WindyDay2";
		wfName[7]="WindyDay3";
		wfName[8]="WindyDay4";
		wfName[9]="SummerDay1";
		wfName[10]="SummerDay2";
		wfName[11]="SummerDay3";
		wfName[12]="SummerDay4";
		wfName[13]="Constant1";
		wfName[14]="ConstantUp1";
	}

	/// <summary>
	/// Simple flag store, set and read by callers through the two accessors below.
	/// </summary>
	private float exitFlag =0;
	public float getExitFlag() {
		return exitFlag;
	}

	public void setExitFlag(float fl) {
		exitFlag = fl;
	}

	/// <summary>
	/// The order matters. ctx must be set before loadContent, which reaches items through it.
	/// webAddress must exist before loadContent reads the web lists. The starting model and
	/// landscape can only be chosen after the catalogues exist.
	/// </summary>
	void Awake() {

		debugFlag = false;
		if(debugFlag) Debug.Log("Context: Absolute RC build 1273");
		modelType = APP_HELI;
		appType = APP_IAP;
		storageType = STORAGE_COMMON;
		amazonBoatsFlag = 0;
		assetName = "model.unity3d";
		appWebID = "common-v1";
		// appID names the cached files and the STORAGE_OLD web folder.
		if(modelType == APP_PLANE) appID="cvplane2-v1";
		if(modelType == APP_HELI) appID="cvheli2-v1";
		if(modelType == APP_ALL) appID="cvall-v1";
		if(modelType == APP_BOATS) appID="cvboats-v2";
		if(modelType == APP_BOATS1) appID="cvboats1-v1";

		if(modelType == APP_PLANE) {
			modelList = "modelsPlaneANDR-V1.txt";
			landscapeList = "landscapesPlaneANDR-V1.txt";
		}
		if(modelType == APP_HELI) {
			modelList = "modelsHeliANDR-V1.txt";
			landscapeList = "landscapesHeliANDR-V1.txt";
		}
		if(modelType == APP_ALL) {
			modelList = "modelsAllANDR-V1.txt";
			landscapeList = "landscapesAllANDR-V1.txt";
		}
		if(modelType == APP_BOATS) {
			modelList = "modelsBoatsANDR-V1.txt";
			landscapeList = "landscapesBoatsANDR-V1.txt";
			
		}
		if(modelType == APP_BOATS1) {
			modelList = "modelsBoats1ANDR-V1.txt";
			landscapeList = "landscapesBoats1ANDR-V1.txt";
			
		}
		if(amazonBoatsFlag == 1) { 
			modelList = "modelsBoatsAmazon-V1.txt";
			landscapeList = "landscapesBoatsAmazon-V1.txt";
		}
		Debug.Log("Using modellist="+modelList+" and landlist="+landscapeList);

		bildWindNames ();
		
		flagUnapprovedPurchases = 1;
		payOption1 = 1;
		test = 0;

		// With test above 0, purchases are simulated and saved purchases are overwritten on load.
		// Otherwise real billing and the checkAndDisable pass are used.
		if(test > 0) {
			deleteCache = false;
			testPurchase = 1;
			erasePurchases = 1;
			forceLoadParams = false;
			restorePurchasesFlag = false;
			demoMode = 0;
			flagUnapprovedPurchases = 0;
		} else {
		
			deleteCache = false;
			testPurchase = 0;
			erasePurchases = 0;
			forceLoadParams = false;
			restorePurchasesFlag = true;
		
			demoMode = 0;
			flagUnapprovedPurchases = 1;
		}
		groundLevel = -1.7f;
		

		specialOffer = false;
		specialOfferFlag = 0;
		controlMode = 2;
		controlModeBoat = 6;
		if(modelType == APP_BOATS) {
			
			camMode = 5;
			curSkill = 3;
		}
		// The APP_BOATS1 variant offers only the all-content bundle and starts in the purchase
		// scene.
		if(modelType == APP_BOATS1) {
			
			camMode = 8;
			curSkill = 2;
			specialOffer = true;
			specialOfferID = "com.wellafen.boat2.allcontent";
			enableGameOnly = true;
		}
		curLandobject = 0;
		ctx = this;
		gx = new GameContext();
		camMode1 = "Fixed Point";
		camMode2 = "Zoom 2";
		camMode3 = "No Zoom";
		camMode4 = "Follow";
		camMode5 = "Follow (Far)";
		camMode6 = "Follow (Close)";
		camMode7 = "Pilot View (FPV)";
		camMode8 = "Track Follow";

		Application.targetFrameRate = 60;

		DontDestroyOnLoad (gameObject);

// default base and web address
		baseAddress = baseAddress1;
		try {
			string[] baseAddr = readWebFileLines(
				"http://appcontent.example/mobile/contentAndroidServerURL.txt");
			if (baseAddr != null) {
				string baseHttpAddr = baseAddr [0].Trim ();
				if (baseHttpAddr.StartsWith ("http://")) {
					baseAddress = baseHttpAddr;
				}
			}
		}
		catch(Exception) {
		}

		Debug.Log("Build 927, using content URL " + baseAddress);
			
		webAddress = baseAddress + "/" + appID;
		if(storageType == STORAGE_COMMON) webAddress = baseAddress + "/" + appWebID;
		
// init internet connect
		checkInternet();
		// Records the starting connection state next to the current one.
		internetConnectOld = internetConnect;

// add url and text
		if(modelType == APP_BOATS || modelType == APP_BOATS1) {			
			addURL = "market://details?id=com.wellafen.cvplane2";
			addText = "Please try our free flight simulator:\n\nAbsolute RC Simulator\n\nWind or rain outside, start flying now!";
			if(amazonBoatsFlag == 1) {				
				addText = "Please try our products:\n\nAbsolute RC Line of RC Simulators\n\nWind or rain outside, start flying now!";
				addURL = "http://appvendor.example";
			}
		}
// load planes and land
		loadContent();

		// curModel is still 0 here. After reorder, index 0 is the first item whose state is not 0.
		if(getModelGameItem(curModel).mType == M_HELI) PurchaseMenu.modelTypeStart = M_HELI;
		if(getModelGameItem(curModel).mType == M_PLANE) PurchaseMenu.modelTypeStart = M_PLANE;
		if(getModelGameItem(curModel).mType == M_BOAT) PurchaseMenu.modelTypeStart = M_BOAT;
		getProperLandscape();
		int first_level = 0;
		first_level = LEVEL_MENU;
		if(test == 2) first_level = LEVEL_PLAY;
		// Boats1 opens the purchase scene showing the landscape list at the current landscape.
		if(modelType == APP_BOATS1) {
			PurchaseMenu.gInd = ctx.curLandscape;
			PurchaseMenu.gItems = ctx.landItems;
			PurchaseMenu.type = 1;
			first_level = LEVEL_PURCHASE;
		}

		// Moves to the first usable (state 1) model that fits the variant: planes for APP_PLANE
		// and APP_ALL, helicopters for APP_HELI, boats for APP_BOATS. APP_BOATS1 keeps curModel.
		for (int ik = 0; ik < modelItems.Length; ik++) {
			if (modelItems [ik].state == 1 && modelItems [ik].mType == M_PLANE && modelType == APP_PLANE) {
				curModel = ik;
				getProperLandscape();
				break;
			}
			if (modelItems [ik].state == 1 && modelItems [ik].mType == M_PLANE && modelType == APP_ALL) {
				curModel = ik;
				getProperLandscape();
				break;
			}
			if (modelItems [ik].state == 1 && modelItems [ik].mType == M_HELI && modelType == APP_HELI) {
				curModel = ik;
				getProperLandscape();
				break;
			}
			if (modelItems [ik].state == 1 && modelItems [ik].mType == M_BOAT && modelType == APP_BOATS) {
				curModel = ik;
				getProperLandscape();
				break;
			}
		}

		
		// The first scene loads only if loadContent got through without an exception. Otherwise
		// Awake loads no scene.
		if(loadingAllContentFinished == 1) Application.LoadLevel(first_level);
		
	}

	/// <summary>
	/// The steps run in this order: unload old bundles, read bundled content, unlock the free
	/// subset, read the web lists and drop entries already bundled, build the catalogues, start
	/// billing, restore saved states, and move owned items to the front. Any exception stops the
	/// sequence, and loadingAllContentFinished stays 0.
	/// </summary>
	public void loadContent() {
		if(debugFlag) Debug.Log("loadAllContent start");
		try {
			PlayerPrefs.SetString ("loadContent", System.DateTime.Now.ToString ());
			startingContentCount = 0;
			// Unload(true) also destroys objects loaded from these bundles, so instances built
			// from them must not be in use.
			for (int i = 0; i < bundleList.Count; i++) {
				bundleList [i].Unload (true);
			}
			bundleList = new List<AssetBundle> ();
			
// add list of store
			storeModList = new List<GameItem> ();
			storeLanList = new List<GameItem> ();
			
// load default planes, they always exist
			localModList = new List<GameItem> ();
			localLanList = new List<GameItem> ();
			// Each index file lists one Resources folder per line. Reading stops at the first "//"
			// line, the first empty line, or the first folder that loadResource rejects, so later
			// entries are ignored.
			string[] models = readResourceText("models/models");
			string[] landscapes = readResourceText("landscapes/landscapes");
			for(int i = 0;i < models.Length;i++) {
				models[i] = models[i].Trim();
				if(models[i].StartsWith("//")) break;
				if(models[i].Length == 0) break;
				if(debugFlag) Debug.Log("load mod resource "+models[i]);
				GameItem item = loadResource(models[i], 1);
				if(item == null) break;
				localModList.Add(item);
			}
			for(int i = 0;i < landscapes.Length;i++) {
				landscapes[i] = landscapes[i].Trim();
				if(landscapes[i].StartsWith("//")) break;
				if(landscapes[i].Length == 0) break;
				if(debugFlag) Debug.Log("load land resource "+landscapes[i]);
				GameItem item = loadResource(landscapes[i], 2);
				if(item == null) break;
				localLanList.Add(item);
			}
			
			if(debugFlag) Debug.Log ("all local content was loaded as purchased ******************");

// enable local content (make it purchased)
			GameItem[] its = localModList.ToArray();
			if(its != null && its.Length > 0) {
				for(int i = 0;i < its.Length;i++) its[i].state = 0;
			}
			enableContent(its[0]);
			enableContent(its[1]);
			enableContent(its[2]);
			enableContent(its[7]);
			its = localLanList.ToArray();
			if(its != null && its.Length > 0) {
				for(int i = 0;i < its.Length;i++) its[i].state = 0;
			}
			enableContent(its[0]);
			enableContent(its[1]);
			enableContent(its[2]);
			enableContent(its[3]);
			enableContent(its[4]);
			enableContent(its[5]);
			enableContent(its[9]);

// load web content
			storeModList = readGameItems (webAddress, appID, modelList);
			storeLanList = readGameItems (webAddress, appID, landscapeList);

// reset model and land item lists
			modelItems = null;
			landItems = null;
			prune (localModList, storeModList);
			prune (localLanList, storeLanList);
			
//			If erase, delete web purchases
			if(erasePurchases == 1) {
				if(storeModList.Count > 0) savePurchases (storeModList.ToArray ());
				if(storeLanList.Count > 0) savePurchases (storeLanList.ToArray ());
				if(localModList.Count > 0) savePurchases (localModList.ToArray ());
				if(localLanList.Count > 0) savePurchases (localLanList.ToArray ());
				PlayerPrefs.SetFloat (specialOfferID, 0f);
			}
			// Bundled items come first. level is the 1-based position in the combined array.
			modelItems = buildGameItems(localModList, null, storeModList);
			landItems = buildGameItems(localLanList, null, storeLanList);
			if(modelItems != null) {
				for(int i = 0;i < modelItems.Length;i++) modelItems[i].level = i+1;
			}
			if(landItems != null) {
				for(int i = 0;i < landItems.Length;i++) landItems[i].level = i+1;
			}

			// Web items get no type in readGameItems, so every landscape is marked type 2 here.
			for (int i = 0; i < landItems.Length; i++) {
				landItems [i].type = 2;
			}
			if(debugFlag) Debug.Log("loadOnlineContent: modelItems.Length = " + modelItems.Length);
			if(debugFlag) Debug.Log("loadOnlineContent: landItems.Length = " + landItems.Length);

				// enableContent ignores null, so ids absent from the catalogues are skipped.
				if(appType == APP_FULL) {

					if(modelType == APP_PLANE) {
						enableContent (getGameItem (modelItems, "plane.at6"));
						enableContent (getGameItem (modelItems, "plane.p51"));
						enableContent (getGameItem (modelItems, "plane.a10"));
						enableContent (getGameItem (landItems, "plane.land.islandfliers"));
						enableContent (getGameItem (landItems, "plane.land.tangamanga"));
					}
					if(modelType == APP_HELI) {
						enableContent (getGameItem (modelItems, "heli.twister"));
						enableContent (getGameItem (modelItems, "heli.ch46"));
						enableContent (getGameItem (modelItems, "heli.trex450"));
						enableContent (getGameItem (landItems, "heli.land.islandfliers"));
						enableContent (getGameItem (landItems, "heli.land.tangamanga"));
					}
				}

			// Runs before loadPurchases, so the ids it queries are chosen from the states set so
			// far in this method, not from saved purchases.
			initInAppPurchases();
			loadPurchases(ctx.modelItems);
			loadPurchases(ctx.landItems);


			// A saved value of exactly 1 for the offer key means it was already bought.
			if(PlayerPrefs.GetFloat(specialOfferID) == 1) specialOffer = false;
			// Moves owned items to the front. Only landscapes get their level renumbered
			// afterwards, so models keep the levels from their earlier positions.
			reorder(ctx.modelItems);
			reorder(ctx.landItems);
			if(landItems != null) {
				for(int i = 0;i < landItems.Length;i++) {
					landItems[i].level = i+1;
				}
			}
			Debug.Log("startingContentCount: " + ctx.startingContentCount);
			loadingAllContentFinished = 1;
		}
		catch(System.Exception ex ) {
			if(debugFlag) Debug.Log("loadOnlineContent: "+ex.StackTrace);
			if(debugFlag) Debug.Log(ex.StackTrace);
		}
	}	

	/// <summary>
	/// Returns true when there is no cached list or when the cached and web lists differ in line
	/// count. It returns false when offline, when the web is unreachable, or when the counts match.
	/// Example: 12 cached lines and 12 web lines with one id replaced gives false.
	/// </summary>
	public bool reloadContent() {
		string[] localLines = null;
		string[] remoteLines = null;
		string ipath = UnityEngine.Application.persistentDataPath + "/" + appID;
		if(!ctx.internetConnect) return false;
		localLines = readFileLines(ipath + "." + modelList);
		if(localLines == null) return true;
		remoteLines = readWebFileLines(webAddress + "/" + modelList);
		if(remoteLines == null) return false;
		if(localLines.Length != remoteLines.Length) return true;
		localLines = readFileLines(ipath + "." + landscapeList);
		if(localLines == null) return true;
		remoteLines = readWebFileLines(webAddress + "/" + landscapeList);
		if(remoteLines == null) return false;
		if(localLines.Length != remoteLines.Length) return true;
		return false;
	}

	/// <summary>
	/// Stable partition with owned items first. States a0 b1 c5 d0 e3 become b c e a d. The array
	/// is rewritten in place, so callers holding it see the new order.
	/// </summary>
	public void reorder(GameItem[] gi) {
		GameItem[] gti = new GameItem[gi.Length];
		int j = 0;
		for (int i = 0; i < gi.Length; i++) {
			if(gi[i].state != 0){
				gti[j] = gi[i];
				j++;
			}
		}
		for (int i = 0; i < gi.Length; i++) {
			if(gi[i].state == 0){
				gti[j] = gi[i];
				j++;
			}
		}
		for (int i = 0; i < gi.Length; i++) {
			gi[i] = gti[i];
		}
	}

	/// <summary>
	/// Swaps state-1 items forward, but does not keep their order. a0 b1 c1 goes b a c, then c a b,
	/// then c b a.
	/// </summary>
	public void reorder1(GameItem[] gi) {
		for (int i = 0; i < gi.Length; i++) {
			if(gi[i].state != 1){
				for(int k = i+1;k < gi.Length;k++) {
					if(gi[k].state == 1){
						GameItem gg = gi[i];
						gi[i] = gi[k];
						gi[k] = gg;
					}
				}
			}
		}
	}

	/// <summary>
	/// Start runs after Awake, so the time budget is restored once the catalogues exist.
	/// </summary>
	void Start() {
		initTimeUse();
	}
	
	/// <summary>
	/// The name includes the time down to the second, so two shots in the same second write to the
	/// same file.
	/// </summary>
	public static string ScreenShotName(int width, int height) {
		return string.Format("{0}/../screenshots/screen_{1}x{2}_{3}.png", 
		                     Application.dataPath, 
		                     width, height, 
		                     System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
	}
	public int dStarted;
	public int totalPurchased;
	private bool takeHiResShot = false;
	
	/// <summary>
	/// Has no yield, so calling it from Update runs it through at once. It clears takeHiResShot
	/// first, so one key press takes one shot.
	/// </summary>
	private IEnumerator UploadPNG() {
		takeHiResShot = false;
		int w = Screen.width;
		int h = Screen.height;

		Texture2D sc = new Texture2D (w, h, TextureFormat.RGB24, false);
		sc.ReadPixels (new Rect (0, 0, w, h), 0, 0);
		sc.Apply ();
		byte[] png = sc.EncodeToPNG ();
		Destroy (sc);
		string filename = ScreenShotName (w, h);
		System.IO.File.WriteAllBytes (filename, png);
		if (debugFlag) Debug.Log (string.Format ("Took screenshot to: {0}", filename));
		return null;
		
	}
	
	public Wind wind;
	/// <summary>
	/// Builds a new Wind that reads the script named by wfName[i] from the "wind" path, and
	/// computes its first step straight away.
	/// </summary>
	public void loadWind(int i) {
		wind = new Wind (this);
		wind.windPath = "wind";
		wind.windScriptName = wfName [i];
		wind.loadFlag = 1;
		wind.calcWind (Time.deltaTime);
	}
	Rigidbody body;
	
	void Update() {
		// The |= keeps a request pending until UploadPNG clears it.
		takeHiResShot |= Input.GetKeyDown("k");
		
		if(takeHiResShot)
		{
			UploadPNG();
		}

		computeFPS ();
		computeFPS1 ();

		// The wind is created lazily with index 0. After that, windDir and windCoef are pushed
		// into it every frame before it advances.
		if(wind == null) {
			if(debugFlag) Debug.Log("*********** start the wind system ***********");
			curWind = 0;
			loadWind(curWind);
		} else {
			wind.windDir = windDir;
			wind.windCoef = windCoef;
			wind.calcWind(Time.deltaTime);
		}

		// Counts items not in state 0 or 3, minus startingContentCount. For example, 11 free
		// unlocks and 12 qualifying items leave totalPurchased at 1, which ends the free-time
		// limit in updateTimeUse.
		totalPurchased = 0;
		if(modelItems != null) {
			for(int i = 0;i < modelItems.Length;i++) {
				if(modelItems[i].state != 0 && modelItems[i].state != 3) totalPurchased++;
			}
		}
		if(landItems != null) {
			for(int i = 0;i < landItems.Length;i++) {
				if(landItems[i].state != 0 && landItems[i].state != 3) totalPurchased++;
			}
		}
		totalPurchased = totalPurchased - startingContentCount;

		// showState 0 means the image is still needed. Setting 2 before starting the coroutine
		// stops the next frame from starting it again. These loops stop once dStarted reaches 3.
		if(modelItems != null) {
			for(int i = 0;i < modelItems.Length;i++) {
				if(dStarted >= 3) break;
				if(modelItems[i].showState == 0) {
					modelItems[i].showState = 2;
					StartCoroutine(modelItems[i].webDownload(webAddress, appID, "image.jpg",1));
				}
			}
		}
		if(landItems != null) {
			for(int i = 0;i < landItems.Length;i++) {
				if(dStarted >= 3) break;
				if(landItems[i].showState == 0) {
					landItems[i].showState = 2;
					if(debugFlag) Debug.Log("####### Download image for: " + landItems[i].productIdentifier);
					StartCoroutine(landItems[i].webDownload(webAddress, appID, "image.jpg",1));
				}
			}
		}
		// Owned web items waiting at state 5 move to 2 as their bundle download starts, but only
		// once their image is shown (showState 1). These loops stop once dStarted reaches 1.
		if(modelItems != null) {
			for(int i = 0;i < modelItems.Length;i++) {
				if(dStarted >= 1) break;
				if(modelItems[i].state == 5 && modelItems[i].showState == 1) {
					modelItems[i].state = 2;
					if(debugFlag) Debug.Log("####### Download content for: " + modelItems[i].productIdentifier);
					StartCoroutine(modelItems[i].webDownload (webAddress, appID,assetName, 2));
				}
			}
		}
		if(landItems != null) {
			for(int i = 0;i < landItems.Length;i++) {
				if(dStarted >= 1) break;
				if(landItems[i].state == 5 && landItems[i].showState == 1) {
					landItems[i].state = 2;
					if(debugFlag) Debug.Log("####### Download content for: " + landItems[i].productIdentifier);
					StartCoroutine(landItems[i].webDownload (webAddress, appID,assetName, 2));
				}
			}
		}
// disable unsold items from purchase only if sale data is not empty and the item was purchased
		if(enableGameOnly == false && flagUnapprovedPurchases == 1 && loadingAllContentFinished == 1 && productDataReceived == 1) {
			productDataReceived = 2;
			for(int i = 0;i < modelItems.Length;i++) {
				checkAndDisable(modelItems[i]);
			}
			for(int i = 0;i < landItems.Length;i++) {
				checkAndDisable(landItems[i]);
			}
		}
		if(ctx.demoMode == 1) demoControls();
		updateTimeUse();
	}

	/// <summary>
	/// Moves the model kinematically for demo shots. Channel 2 beyond +0.8 moves it up by axis 4,
	/// and below -0.8 moves it along its horizontal direction from the world origin. Channel 1
	/// beyond +0.8 orbits it around the origin, and below -0.8 yaws it.
	/// </summary>
	void demoControls() {
		if(modelObject == null) return;
		if(ctx.ctl == null) return;
			body = modelObject.rigidbody;
			body.isKinematic = true;
		Vector3 pos = body.transform.position;
			float axis2 = ctx.ctl.getAxis(2);
			if(axis2 > 0.8f) {
				pos.y = pos.y + ctx.ctl.getAxis(4)*Time.deltaTime*1;
				body.transform.position = pos;
			}
			if(axis2 < -0.8f) {
				Vector3 xz = pos;
				xz.y = 0;
				xz.Normalize();
				pos = pos + xz * ctx.ctl.getAxis(4) * Time.deltaTime*2;
				body.transform.position = pos;
			}
			float axis3 = ctx.ctl.getAxis(1);
			if(axis3 > 0.8f) {
				body.transform.RotateAround(Vector3.zero, Vector3.up, ctx.ctl.getAxis(4));
			}
			int elevCh = 1;
			int rollCh = 2;
			int yawCh = 4;
			if(ctx.mType == M_BOAT) {
				elevCh = 2;
				rollCh = 1;
				yawCh = 4;
			}
			float elevCoef1 = 0.5f;
			if(axis3 < -0.8f) {
				body.transform.Rotate(new Vector3(0, ctx.ctl.getAxis(yawCh), 0));
			}
			// Values beyond ±0.8 pick the moves above, so they are zeroed here. Inside ±0.1 is a
			// dead zone, and values in between are pulled 0.1 toward zero. An input of 0.5 becomes
			// 0.4 and turns the model 0.2 degrees this frame.
			float axis = ctx.ctl.getAxis(elevCh);
			if(axis < 0.1f && axis > -0.1f) axis = 0;
			if(axis > 0.8f || axis < -0.8f) axis = 0;
			if(axis > 0.1f) axis -= 0.1f;
			if(axis < -0.1f) axis += 0.1f;
			if(ctx.mType == M_HELI) axis = -axis;
			body.transform.Rotate (axis*elevCoef1, 0, 0);
			axis = ctx.ctl.getAxis(rollCh);
			if(axis < 0.1f && axis > -0.1f) axis = 0;
			if(axis > 0.8f || axis < -0.8f) axis = 0;
			if(axis > 0.1f) axis -= 0.1f;
			if(axis < -0.1f) axis += 0.1f;
			if(ctx.mType == M_HELI) axis = -axis;
			if(ctx.mType == M_BOAT) axis = -axis;
			body.transform.Rotate (0, 0, axis*elevCoef1);
	}
	/// <summary>
	/// Copies the store's title, description and price onto a catalogue item that is on sale. With
	/// real billing, an item missing from a non-empty sale list, and not in state 1, 2 or 5,
	/// becomes 3.
	/// </summary>
	private void checkAndDisable(GameItem to) {
		if(to == null) return;
		if(saleItemsList == null) return;
		if(saleItemsList.Count == 0) return;
		float fg = 0;
		foreach(GameItem items in saleItemsList){
			if(to.productIdentifier == items.productIdentifier) {
				fg = 1;
				to.title=items.title;
				to.description=items.description;
				to.formattedPrice=items.formattedPrice;
			}
		}
		if(testPurchase == 0 && fg == 0 && to.state != 1 && to.state != 2 && to.state != 5) to.state = 3;
	}

	/// <summary>
	/// When no instance exists yet, this starts loading the first scene. It still returns whatever
	/// ctx holds, so callers must handle null.
	/// </summary>
	public static Context getContext() {
		if(ctx == null) {
			Application.LoadLevel(LEVEL_START);
		}
		return ctx;
	}

	public static bool isCreated() {
		if(ctx == null) return false;
		return true;
	}

	/// <summary>
	/// No bounds or null checks. The index must be valid for modelItems.
	/// </summary>
	public GameObject getModel(int i) {
		if(debugFlag) Debug.Log("getModel param=" + i);
		return modelItems[i].gobj;
	}

	public GameItem getModelGameItem(int i) {
		return modelItems[i];
	}
	/// <summary>
	/// Returns null before the catalogue is built. Out-of-range indexes still throw.
	/// </summary>
	public GameItem getLandGameItem(int i) {
		if(landItems == null) return null;
		return landItems[i];
	}

	
	public GameObject getModelC(int i) {
		if(debugFlag) Debug.Log("getModelC param=" + i);
		return modelItems[i].gobj1;
	}

	public GameObject getLandscape(int i) {
		if(debugFlag) Debug.Log("getLandscape param=" + i+" "+landItems[i].productIdentifier);
		return landItems[i].gobj;
	}

	/// <summary>
	/// Only 0, 1 and 2 map to objects. Any other index gives null.
	/// </summary>
	public GameObject getLandscapeObject(int i) {
		if(i == 0) return landscapeObject1;
		if(i == 1) return landscapeObject2;
		if(i == 2) return landscapeObject3;
		return null;
	}

	void OnPauseGame() {
		paused = true;
	}
	
	void OnResumeGame() {
		paused = false;
	}
	protected bool paused = false;

	/// <summary>
	/// Blocking GET decoded as ASCII. The reader and response are closed in finally, and any
	/// failure gives null.
	/// </summary>
	public string getWebText(string url) {
		string strResponse = null;
		WebResponse objResponse = null;
		StreamReader objReader = null;
		try {
			HttpWebRequest req = (HttpWebRequest)System.Net.WebRequest.Create(url);
			req.Method = "GET";
			objResponse = req.GetResponse();
			objReader = new StreamReader(objResponse.GetResponseStream(),Encoding.ASCII);
			strResponse = objReader.ReadToEnd();
			return strResponse;
		}
		catch (Exception ) {
		}
		finally {
			if(objReader != null) objReader.Close();
			if(objResponse != null) objResponse.Close();
		}
		return null;
	}

	
	/// <summary>
	/// Renames the item's object to "ModelObject" and mutes its audio before storing it in model2.
	/// An item with no object is skipped.
	/// </summary>
	public void initObj(GameItem item) {
		if (item.gobj == null) {
			return;
		}
		item.gobj.name ="ModelObject";
		item.gobj.gameObject.audio.mute = true;
		model2 = item.gobj;
	}

	/// <summary>
	/// Picks the ad file pair for this variant, falling back to the default pair. It replaces
	/// addURL and addText only when the fetch returns text, so offline the built-in ad stays.
	/// </summary>
	public void loadAddData() {
			string surl = string.Empty;
			string stext = string.Empty;
			surl = "/mobileAddURL.txt";
			stext = "/mobileAddText.txt";
			if(appType == APP_IAP) {
				if(modelType == APP_HELI) {
					surl = "/mobileAddURL4.txt";
					stext = "/mobileAddText4.txt";
				} 
				if(modelType == APP_PLANE) {
					surl = "/mobileAddURL3.txt";
					stext = "/mobileAddText3.txt";
				} 
				if(modelType == APP_ALL) {
					surl = "/mobileAddURL.txt";
					stext = "/mobileAddText.txt";
				} 
				if(modelType == APP_BOATS) {
					surl = "/mobileAddURL3.txt";
					stext = "/mobileAddText3.txt";
				} 
			}
			if(appType == APP_FULL) {
				surl = "/mobileAddURL.txt";
				stext = "/mobileAddText.txt";
			}
			string stext1 = getWebText(serverURL + surl);
			string stext2 = getWebText(serverURL + stext);
			if(stext1 != null) {
				addURL = stext1;
			}
			if(stext2 != null) {
				addText = stext2;
			}
		}

	/// <summary>
	/// Spawns the bundle's main asset at (4,0,-1), adds helicopter control and shadow components,
	/// names it "ModelObject" and mutes its audio.
	/// </summary>
	private void createObject(WWW download) {
		AssetBundle helicopterBundle = download.assetBundle;
		Quaternion spawnRotation = Quaternion.identity;
		spawnRotation = Quaternion.EulerAngles(0, 30, 0);
		Vector3 spawnPostion = new Vector3(4,0,-1);
		GameObject go = (GameObject)Instantiate (helicopterBundle.mainAsset, spawnPostion, spawnRotation);
		go.AddComponent<HeliController>();
		go.AddComponent<Shadow>();
		go.name = "ModelObject";
		go.gameObject.audio.mute = true;
	}
	private float accum   = 0f; // FPS accumulated over the interval
	private int   frames  = 0; // Frames drawn over the interval
	public float  timeleft= 0f; // Left time for current interval
	public float  fps     = 0f; // Current FPS

	/// <summary>
	/// Averages the per-frame rate timeScale/deltaTime, not frames per elapsed time. Frames of 0.01
	/// s and 0.03 s give (100 + 33.3) / 2 = 66.7, where 2 frames in 0.04 s would be 50. fps is
	/// published when the next interval starts.
	/// </summary>
	void computeFPS() {
		if(timeleft <= 0f) {
			if(frames != 0) fps    = accum/frames;
			timeleft = updateInterval;
			accum = 0f;
			frames = 0;
		}
		timeleft -= Time.deltaTime;
		accum += Time.timeScale/Time.deltaTime;
		++frames;
	}

	private float accum1   = 0f; // FPS accumulated over the interval
	private int   frames1  = 0; // Frames drawn over the interval
	public float  timeleft1= 0f; // Left time for current interval
	public float  fps1     = 0f; // Current FPS

	/// <summary>
	/// Same averaging as computeFPS over updateInterval1, so it reacts faster than fps.
	/// </summary>
	void computeFPS1() {
		if(timeleft1 <= 0f) {
			if(frames1 != 0) fps1    = accum1/frames1;
			timeleft1 = updateInterval1;
			accum1 = 0f;
			frames1 = 0;
		}
		timeleft1 -= Time.deltaTime;
		accum1 += Time.timeScale/Time.deltaTime;
		++frames1;
	}

	/// <summary>
	/// Decides from the item's own type and ctx.mType. The type and modelType arguments are not
	/// read.
	/// </summary>
	public static bool showItem111(GameItem[] gItems, int i, int type, int modelType) {
		if(gItems[i].showState != 1) return false;
		if(gItems[i].type == 1) return true; //always show models
		if(ctx.mType == M_PLANE && gItems[i].landPlaneFlag == 0 && gItems[i].landHeliFlag == 1) return false;
		if(ctx.mType == M_BOAT && gItems[i].lType != L_BOATS_TRACK) return false;
		if(ctx.mType != M_BOAT && gItems[i].lType == L_BOATS_TRACK) return false;
		return true;
	}
	/// <summary>
	/// Values of lType read from the landscape's "conentType" parameter in instantiateLandscape.
	/// </summary>
	public static int L_DEFAULT = 3;
	public static int L_BOATS_TRACK = 4;
	public static int L_CUSTOM = 5;

	/// <summary>
	/// Given showItem's landscape rules, a helicopter accepts any landscape that is neither boat
	/// nor car. A plane accepts such landscapes unless they are marked helicopter-only. A boat
	/// needs the boat flag. If the current landscape fails, the first acceptable one from index 0
	/// is taken, and PurchaseMenu.landTypeStart gets the filter code that was used.
	/// </summary>
	public void getProperLandscape() {
		GameItem gi = ctx.getModelGameItem (ctx.curModel);
		Debug.Log ("getProperLandscape ga.mType=" + gi.mType);
		int modelType_wanted = gi.mType;
		int modelType_wanted1 = modelType_wanted;
		if (modelType_wanted1 == M_HELI) {
			if (showItem (landItems, ctx.curLandscape, 1, M_PLANE)) {
				modelType_wanted1 = M_PLANE;
				PurchaseMenu.landTypeStart = modelType_wanted1;
				Debug.Log ("getProperLandscape1 PurchaseMenu.modelType=" + modelType_wanted1);
				return;
			}
		}
		if (modelType_wanted1 == M_PLANE)
			modelType_wanted1 = M_HELI;
		if (showItem (landItems, ctx.curLandscape, 1, modelType_wanted1)) {
			PurchaseMenu.landTypeStart = modelType_wanted1;
			Debug.Log ("getProperLandscape1 PurchaseMenu.modelType=" + modelType_wanted1);
			return;
		}
		ctx.curLandscape = getNext (landItems, -1, 1, modelType_wanted1); 
		PurchaseMenu.landTypeStart = modelType_wanted1;
		Debug.Log ("getProperLandscape2 PurchaseMenu.modelType=" + modelType_wanted1);
	}

	/// <summary>
	/// Derives the wanted model type from the landscape flags; for a web landscape (heli 1, plane
	/// 1, boat 0) that is M_PLANE. For helicopter, boat or car, the current model is kept only if
	/// its type matches exactly. For plane, a current helicopter or plane is kept. Otherwise the
	/// first matching model is chosen and its type is handed to PurchaseMenu.
	/// </summary>
	public void getProperModel() {
		int modelType_wanted = M_HELI;
		GameItem gi_wanted = ctx.getLandGameItem (ctx.curLandscape);
		if(gi_wanted.landBoatFlag == 0) {
			modelType_wanted = M_PLANE;
		}
		if(gi_wanted.landHeliFlag == 1 && gi_wanted.landPlaneFlag == 0 && gi_wanted.landBoatFlag == 0) {
			modelType_wanted = M_HELI;
		}
		if(gi_wanted.landBoatFlag == 1)  modelType_wanted = M_BOAT;
		if(gi_wanted.landCarFlag== 1)  modelType_wanted = M_CAR;

		Debug.Log ("getProperModel modelType=" + modelType_wanted);

		if(modelType_wanted == M_HELI || modelType_wanted == M_BOAT || modelType_wanted == M_CAR){
			if (showItem (modelItems, ctx.curModel, 0, modelType_wanted))
				return;
			ctx.curModel = getNext (modelItems, -1, 0, modelType_wanted); 
			PurchaseMenu.modelTypeStart = modelType_wanted;
		}
		else {
			if(showItem(modelItems, ctx.curModel, 0, M_HELI)) return;
			if(showItem(modelItems, ctx.curModel, 0, M_PLANE)) return;
			modelType_wanted = M_PLANE;
			ctx.curModel = getNext (modelItems, -1, 0, modelType_wanted); 
			PurchaseMenu.modelTypeStart = modelType_wanted;
		}
	}

	
	/// <summary>
	/// Items with showState other than 1 are never shown. Models (type 0) must match modelType
	/// exactly. For landscapes (type 1) the filters are reversed from their names: M_HELI rejects
	/// helicopter-only landscapes, while M_PLANE accepts only them. Other type values check
	/// showState alone.
	/// </summary>
	public static bool showItem(GameItem[] gItems, int i, int type, int modelType) {
		if(gItems[i].showState != 1) return false;
		if(type == 0 && gItems[i].mType != modelType) return false;
		if(type == 1) { //for landscapes only
			Debug.Log ("mname="+gItems[i].title+" mType="+gItems[i].mType+" modelType="+modelType);
			Debug.Log (" hf="+gItems[i].landHeliFlag+" pf="+gItems[i].landPlaneFlag+" bf="+gItems[i].landBoatFlag);
			if(modelType == M_HELI) {
				if(gItems[i].landBoatFlag == 1) return false;
				if(gItems[i].landCarFlag == 1) return false;
				if(gItems[i].landHeliFlag == 1 && gItems[i].landPlaneFlag == 0) return false;
			}
			if(modelType == M_PLANE) {
				if(gItems[i].landPlaneFlag == 1) return false;
				if(gItems[i].landBoatFlag == 1) return false;
				if(gItems[i].landCarFlag == 1) return false;
				if(gItems[i].landHeliFlag != 1) return false;
			}
			if(modelType == M_BOAT) {
				if(gItems[i].landBoatFlag != 1) return false;
			}
			if(modelType == M_CAR) {
				if(gItems[i].landCarFlag != 1) return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Steps backward with wrap-around, so from index 0 of 4 it starts at 3. After more than Length
	/// failed tries it returns 0, even if index 0 does not pass.
	/// </summary>
	public static int getPrev(GameItem[] gItems, int curInd, int type, int modelType) {
		int ct = gItems.Length;
		int tryInd = 0;
		curInd--;
		if(curInd <= -1) curInd = gItems.Length-1;
		while(showItem(gItems, curInd, type, modelType) != true) {
			curInd--;
			if(curInd <= -1) curInd = gItems.Length-1;
			if(showItem(gItems, curInd, type, modelType) == true) break;
			tryInd++;
			if(tryInd > gItems.Length) {
				curInd = 0;
				break;
			}
		}
		return curInd;
	}

	/// <summary>
	/// Steps forward with wrap-around, so passing -1 starts the search at index 0. After more than
	/// Length failed tries it returns 0, whether or not that item passes.
	/// </summary>
	public static int getNext(GameItem[] gItems, int curInd, int type, int modelType) {
		int ct = gItems.Length;
		int tryInd = 0;
		curInd++;
		if(curInd >= gItems.Length) curInd = 0;
		while(showItem(gItems, curInd, type, modelType) != true) {
			curInd++;
			if(curInd >= gItems.Length) curInd = 0;
			if(showItem(gItems, curInd, type, modelType) == true) break;
			tryInd++;
			if(tryInd > gItems.Length) {
				curInd = 0;
				break;
			}
		}
		return curInd;
	}

	/// <summary>
	/// Static copy of mType, set in instantiateModel.
	/// </summary>
	public static float mTYPE;
	Quaternion modelStartRot;

	/// <summary>
	/// State-7 items load their object first. mType comes from the model's "conentType" parameter,
	/// default 0. The model spawns at modelStartPos facing 90 degrees, or 270 for helicopters. The
	/// shadow offset is set per type, and -10000 for boats.
	/// </summary>
	public void instantiateModel() {
		Context ctx = this;
		if(ctx.getModelGameItem(ctx.curModel).state == 7) {
			ctx.getModelGameItem(ctx.curModel).loadGameObject ();
		}
		ctx.mType = (int)ctx.getModelGameItem (ctx.curModel).getParamNum ("conentType", 0);
		mTYPE = ctx.mType;
		ctx.lType = (int)ctx.getLandGameItem (ctx.curLandscape).getParamNum ("conentType", 0);

		modelStartRot = Quaternion.identity;
		ctx.model = (GameObject)Instantiate (ctx.getModel (ctx.curModel), modelStartPos, modelStartRot);
		mctx = ctx.model.gameObject.GetComponent<ModelContext>();
		if (mctx != null) {
			ctx.mctx.setMType (mType);
		}
		if (mctx != null) mctx.setMyGameItem(ctx.getModelGameItem(ctx.curModel));
		float yrot = 90;
		if(ctx.getModelGameItem(ctx.curModel).getParamNum ("conentType", 0) == M_HELI) yrot = 270;
		ctx.model.transform.localRotation = Quaternion.Euler(0, yrot, 0);   
		if(ctx.mType == M_HELI) Shadow.shift = 0;
		if(ctx.mType == M_PLANE) Shadow.shift = 0.07f;
		if(ctx.mType == M_BOAT) Shadow.shift = -10000;
		if(ctx.mType == M_CAR) Shadow.shift = 0.01f;
	}

	/// <summary>
	/// Awake sets 1. updateTimeUse sets 0 as soon as anything is bought.
	/// </summary>
	public float payOption1;
	public float flightTime;
	/// <summary>
	/// Play-time budget in seconds: the initial run time, the renewal amount, and the wait before
	/// renewal. initTimeUse sets defaults and may take them from the server.
	/// </summary>
	private float iInitialRunTime;
	public float iRenewalRunTime;
	public float iWaitRenewalTime = 10f;
	private float uCheckInt = 10f;
	private float uTime1;
	private float uWaitTime;
	/// <summary>
	/// PlayerPrefs keys for the remaining run time, the remaining wait, and the moment the wait was
	/// saved.
	/// </summary>
	private string uWaitTimeKey = "uWTime";
	private float uRunTime;
	private string uRunTimeKey = "uRTime";
	private string uDateTimeKey = "uDTime";
	private string uDateTime = string.Empty;
	private string uDateTimeNone = "none";
	private float iHourRunTime = 3600;

	/// <summary>
	/// Defaults are 1800 s to start, 600 s per renewal and 7200 s of waiting. The server's first
	/// line may override them as three integers. A failed int.Parse keeps the values parsed before
	/// it, for example a new initial time with the default renewal and wait. test 1 shrinks them
	/// and clears the saved run time.
	/// </summary>
	void initTimeUse() {
		iInitialRunTime = 1800; //sec
		iRenewalRunTime = 600; //sec
		iWaitRenewalTime = 7200; //sec

		string str = "";
		// The suffix is empty, so the PlayerPrefs keys equal the product-id prefixes.
		string nm1 = unlimitedTimeStr + str;
		string nm2 = oneHourTimeStr + str;
		unlimitedTime = nm1;
		oneHourTime = nm2;
		uCheckInt = 10f;
		try {
			string[] webfile = readWebFileLines (
				"http://appcontent.example/mobile/RenewalTimes1.txt");
			if(webfile != null) {
				string twaitstr1 = webfile[0].Trim();
				if(twaitstr1.Length != 0) {
					char[] chd = { ' ' };
					string[] parts = twaitstr1.Split (chd, System.StringSplitOptions.RemoveEmptyEntries);
					if(parts != null && parts.Length >= 3) {
						iInitialRunTime = int.Parse(parts[0]); //sec
						iRenewalRunTime = int.Parse(parts[1]); //sec
						iWaitRenewalTime = int.Parse(parts[2]); //sec
						Debug.Log("@@@------------------ init params=" + iInitialRunTime + " " + iRenewalRunTime + " " + iWaitRenewalTime);
						if(test == 1) {
						iInitialRunTime = 1000;
						iRenewalRunTime = 6; //sec
						iWaitRenewalTime = 20; //sec
							clearRunTime();
						}
					}
				}
			}
		} catch(Exception ) {}

		// A saved wait shrinks by the time since it was stamped. 7200 s saved one hour ago resumes
		// at 3600, clamped at 0. An unreadable date turns into NO_WAIT_DATE.
		float twaitt = PlayerPrefs.GetFloat(uWaitTimeKey, NO_WAIT_DATE); 
		if(twaitt != NO_WAIT_DATE) {
			DateTime now = System.DateTime.Now;
			DateTime then;
			string sdate = PlayerPrefs.GetString(uDateTimeKey, uDateTimeNone);
			if(DateTime.TryParse(sdate, out then)) { 
				TimeSpan ts1 = now.Subtract(then);
				twaitt = twaitt - (float)ts1.TotalSeconds;
				if(twaitt < 0) twaitt = 0;
				setWaitTime(twaitt);
			} else {
				Debug.Log("-------------------- no waitTime="+NO_WAIT_DATE);
				setWaitTime(NO_WAIT_DATE);
			}
		}
		// A missing or cleared record grants the initial budget. Otherwise the saved remainder
		// carries over.
		twaitt = PlayerPrefs.GetFloat(uRunTimeKey, NO_RUN_TIME);
		if(twaitt == NO_RUN_TIME) {
			setRunTime(iInitialRunTime);
		}
		else {
			setRunTime(twaitt);
		}
	}

	/// <summary>
	/// Any purchase turns the limit off for good. Run time is spent in updateModelUse. This method
	/// counts the wait down and saves both every uCheckInt seconds (10), and each save restamps the
	/// date that initTimeUse measures from.
	/// </summary>
	void updateTimeUse() {
		if(totalPurchased > 0) {
			payOption1 = 0;
			return;
		}
		if(uWaitTime > 0) {
			uWaitTime = uWaitTime - Time.deltaTime;
			if(uWaitTime < 0) {
				uWaitTime = 0;
			}
		}
		uTime1 = uTime1 + Time.deltaTime;
		if(uTime1 > uCheckInt) {
			uTime1 = 0;
			setRunTime(uRunTime);
			setWaitTime(uWaitTime);
		}
	}

	/// <summary>
	/// Changes only the saved values, not uRunTime. The next initTimeUse then starts from
	/// iInitialRunTime.
	/// </summary>
	public void clearRunTime() {
		PlayerPrefs.SetFloat(uRunTimeKey, NO_RUN_TIME);
		PlayerPrefs.SetString(uDateTimeKey, uDateTimeNone);
	}

	/// <summary>
	/// A negative value is stored as NO_WAIT_DATE, so initTimeUse skips restoring it. Zero is saved
	/// as 0. Every call restamps the current time.
	/// </summary>
	public void setWaitTime(float f) {
		uWaitTime = f;
		DateTime now = System.DateTime.Now;
		uDateTime = now.ToString();
		if(uWaitTime < 0) {
			uWaitTime = NO_WAIT_DATE;
		}
		PlayerPrefs.SetFloat(uWaitTimeKey, uWaitTime);
		PlayerPrefs.SetString(uDateTimeKey, uDateTime);
	}
	public float getWaitTime() {
		return uWaitTime;
	}
	public TimeSpan getWaitTimeTS() {
		// The cast drops fractions, so 59.9 s shows as 59 s.
		return new TimeSpan(0, 0, (int)uWaitTime);
	}

	/// <summary>
	/// Negative input is clamped to 0 before it is saved. This also catches updateModelUse
	/// overshooting past zero by one frame.
	/// </summary>
	public void setRunTime(float f) {
		if(f < 0) {
			f = 0;
		}
		uRunTime = f;
		PlayerPrefs.SetFloat(uRunTimeKey, uRunTime);
	}
	public float getRunTime() {
		return uRunTime;
	}
	public TimeSpan getRunTimeTS() {
		return new TimeSpan(0, 0, (int)uRunTime);
	}

	public float maxFlightTime = 60f;
	public float maxSpeed = 1f;

	/// <summary>
	/// Both markers are -999, and PlayerPrefs also uses -999 to mark the time products as refunded.
	/// </summary>
	private const float NO_RUN_TIME = -999f;
	private const float NO_WAIT_DATE = -999f;

	/// <summary>
	/// Spends run time only while the model counts as moving. A helicopter counts above
	/// groundLevel+0.3. A plane counts above groundLevel+1 or faster than maxSpeed. Anything else
	/// counts above maxSpeed/2, which is 0.5 by default. uRunTime can drop below 0 by one dt until
	/// setRunTime clamps it.
	/// </summary>
	public void updateModelUse(float dt, Rigidbody body) {
		float speed = body.velocity.magnitude;
		bool flightFlag = false;
		if(ctx.mType == M_HELI) {
			if(body.position.y > ctx.groundLevel+0.3f) flightFlag = true;
		}else
		if(ctx.mType == M_PLANE) {
			if(body.position.y > ctx.groundLevel+1.0f) flightFlag = true;
			if(speed > maxSpeed) flightFlag = true;
		} else {
			if(speed > maxSpeed/2) flightFlag = true;
		}
		if(flightFlag && uRunTime > 0) {
			uRunTime = uRunTime - dt;
		}
	}

	public GameObject skyDome;
		
	/// <summary>
	/// Loads state-7 landscapes first and reads their type parameters, then places the scene. A sky
	/// material takes priority, and the landscape prefab is then not spawned. The layout depends on
	/// lType: L_DEFAULT adds a lake for boats and a floor otherwise, L_BOATS_TRACK adds the water
	/// objects for boats and cars, and L_CUSTOM clears the default floor before loading extra
	/// objects.
	/// </summary>
	public void instantiateLandscape() {
		Quaternion spawnRotation = Quaternion.identity;
		Vector3 spawnPostion = new Vector3(0,0,0);
		Quaternion spawnRotation1 = Quaternion.identity;
		Vector3 spawnPostion1 = new Vector3(0,0,0);
		
		Context ctx = this;
		if(ctx.getLandGameItem(ctx.curLandscape).state == 7) {
				ctx.getLandGameItem(ctx.curLandscape).loadGameObject ();
			}
		   ctx.mType = (int)ctx.getModelGameItem (ctx.curModel).getParamNum ("conentType", 0);
		   ctx.lType = (int)ctx.getLandGameItem (ctx.curLandscape).getParamNum ("conentType", 0);
		   gType = (int)ctx.getLandGameItem (ctx.curLandscape).getParamNum ("gameType", 0);
		if(gType <= 0) gType = G_DEFAULT;

		spawnRotation = Quaternion.identity;
		spawnPostion = new Vector3(0,
		                          0,
		                          0);
		spawnRotation1 = Quaternion.identity;
		spawnPostion1 = new Vector3(0,
		                           0,
		                           0);
		setWaterLevel(0);


		GameObject grid;
		GameObject tm;
		// An optional TileManager prefab in the landscape's Resources folder is spawned at the
		// origin when present.
		tm = Resources.Load (ctx.getLandGameItem(ctx.curLandscape).path + "/TileManager") as GameObject;

		if (tm != null) {
			grid = (GameObject)Instantiate (tm, 
			                                new Vector3(0,0,0), 
			                                Quaternion.identity);
		}
		if(ctx.getLandGameItem(ctx.curLandscape).skyMat != null) {
			ctx.landscape = null;
			RenderSettings.skybox = ctx.getLandGameItem(ctx.curLandscape).skyMat;
			if(debugFlag) Debug.Log("Using sky box, no landscape");
		} else
		if(ctx.getLandGameItem(ctx.curLandscape).gobj != null) {
			ctx.landscape = (GameObject)Instantiate(ctx.getLandGameItem(ctx.curLandscape).gobj, spawnPostion, spawnRotation);
			if(debugFlag) Debug.Log("Landscape was scaled!!!");
			RenderSettings.skybox = null;
		} else {
			ctx.landscape = null;
		}
		if(ctx.lType == L_DEFAULT) {
			if(ctx.mType == M_BOAT){ 
				GameObject temp = (GameObject)Instantiate(lakeObject1, spawnPostion1, spawnRotation1);
				temp.name = "ObjectsWater";
				if(ctx.landscape != null) {
					// Only the landscape and its direct children move to layer 14. Deeper objects
					// keep their layers.
					ctx.landscape.layer = 14;
					foreach(Transform child in ctx.landscape.transform) {
						child.gameObject.layer = 14;
					}
				}

			}
			else {
				Instantiate(floorObject1, spawnPostion1, spawnRotation1);
				if(ctx.mType == M_HELI ) {
					// Helicopters on default landscapes also get the landscape object chosen by
					// the item's landObjectInd.
					ctx.curLandobject = ctx.getLandGameItem (ctx.curLandscape).landObjectInd;
					if(ctx.getLandscapeObject(ctx.curLandobject) != null)
						Instantiate(ctx.getLandscapeObject(ctx.curLandobject), spawnPostion1, spawnRotation1);
				}
			}
		}
		 if(ctx.lType == L_BOATS_TRACK) {
			if(ctx.mType == M_BOAT || ctx.mType == M_CAR) {
				GameObject temp = ctx.getLandGameItem (ctx.curLandscape).intObjWater;
				if(temp != null) temp = (GameObject)Instantiate(temp, spawnPostion1, spawnRotation1);
				if(temp != null) temp.name = "ObjectsWater";
			}
			else {
				Instantiate(floorObject1, spawnPostion1, spawnRotation1); 				
			}
		 }
		  if(ctx.lType == L_CUSTOM) {
			  removeDefaultFloor();
			  loadExtraObjects();
		  }
	}

	/// <summary>
	/// Spawns the base object when present, then the water set for boats or the air set otherwise,
	/// naming them "ObjectsWater" or "ObjectsAir". skyDome stays null if no object has that name.
	/// </summary>
	private void loadExtraObjects() {
		GameObject go = null;
		Quaternion spawnRotation = Quaternion.identity;
		Vector3 spawnPostion = new Vector3(0,0,0);
		if(ctx.getLandGameItem(ctx.curLandscape).intObjBase != null) Instantiate(ctx.getLandGameItem(ctx.curLandscape).intObjBase, spawnPostion, spawnRotation);
		if(ctx.mType == M_BOAT) go = ctx.getLandGameItem(ctx.curLandscape).intObjWater;
		if(ctx.mType != M_BOAT) go = ctx.getLandGameItem(ctx.curLandscape).intObjAir;
		if(go != null) {
			go = (GameObject)Instantiate(go, spawnPostion, spawnRotation);
			go.name = "ObjectsAir";
			if(ctx.mType == M_BOAT) go.name = "ObjectsWater";
		}
		skyDome = GameObject.Find("Sky Dome (High)");
	}

	int waterId;
	float waterLevel1;

	/// <summary>
	/// Plain holders for the active water id and level. instantiateLandscape resets the level to 0.
	/// </summary>
	public void setActiveWaterId(int i) {
		waterId = i;
	}
	public int getActiveWaterId() {
		return waterId;
	}
	public void setWaterLevel(float f) {
		waterLevel1 = f;
	}
	public float getWaterLevel() {
		return waterLevel1;
	}


	/// <summary>
	/// Objects are deactivated before Destroy, because Unity destroys them only at the end of the
	/// frame. Deactivating first hides them at once.
	/// </summary>
	private void removeDefaultFloor() {
		GameObject go = GameObject.Find("GrassFloor");
		GameObject fc = GameObject.Find("FloorCube");
		GameObject fc1 = GameObject.Find("FloorCube1");
		if (go != null) { go.active = false;}
		if (fc != null) { fc.active = false;}
		if (fc1 != null) { fc1.active = false;}
		if (go != null) { DestroyObject(go);}
		if (fc != null) { DestroyObject(fc);}
		if (fc1 != null) { DestroyObject(fc1);}
	}

	/// <summary>
	/// Changes the shared Button and Label styles of GUI.skin, so every later button and label uses
	/// font1, centred, with button text shifted 15 px down. GUI.skin is usable only from OnGUI.
	/// </summary>
	public void setGUIStyle() {
		GUIStyle buttonStyle = GUI.skin.GetStyle ("Button"); 
		buttonStyle.font = ctx.font1;
		buttonStyle.alignment = TextAnchor.MiddleCenter;
		buttonStyle.contentOffset = new Vector2 (0f, 15f);
		
		GUIStyle labelStyle = GUI.skin.GetStyle ("Label"); 
		labelStyle.font = ctx.font1;
		labelStyle.alignment = TextAnchor.MiddleCenter;
		labelStyle.contentOffset = new Vector2 (0f, 0f);


	}

	public void setGameCamera(GameObject go) {
		gameCamera = go;
	}

	public GameObject getGameCamera() {
		return gameCamera;
	}
	/// <summary>
	/// Fixed design resolution of 1200 by 800, used as the reference size.
	/// </summary>
	public static float getDesignWidth() {
		return 1200;
	}
	public static float getDesignHeight() {
		return 800;
	}
}
