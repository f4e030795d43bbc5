/*
 * Holds the game's process-wide settings as one persistent object. Awake publishes it through the
 * static instance, records the device identifier and type, derives four static URLs from the
 * selected Server, and keeps the object across scene loads. ConfigUrl reads deviceType, deviceID,
 * AppVersion and BaseUrl from here, so Awake must have run before those paths are built. The
 * remaining properties are thin wrappers over PlayerPrefs, so every get reads storage and every
 * set persists at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConfigGame : MonoBehaviour { //singleton
	public static ConfigGame instance;
	public static string deviceID;
	public static string deviceType;
  public enum LOGLEVEL {
    Error,
    Warning,
    Info,
    Verbose
  };

	public enum SERVER
	{
		Development,
		Stage,
		Production
	};
	public SERVER Server = SERVER.Development;
  public LOGLEVEL LogLevel = LOGLEVEL.Error;
  public string AppVersion;
  public string StoreBundleVersion;
  [HideInInspector]
  public string DBVersion;
  [HideInInspector]
	public static string BaseUrl;
	[HideInInspector]
	public static string SiteUrl;
	[HideInInspector]
	public static string ImageUrl;
	[HideInInspector]
	public static string AssetUrl;
	[HideInInspector]
	public static List<string> FacebookScope;
  public int LowMemorySizeForTexture = 1536;

	/// <summary>
	/// The order matters: switchDevice must run before switchServer because ImageUrl embeds
	/// deviceType. With the order reversed, deviceType is still null and the image path gets an
	/// empty segment ("default//").
	/// </summary>
	void Awake(){
		instance = this;
		switchDevice();
		switchServer();
		FacebookScope = new List<string>(){
				"public_profile",
				"email",
				"user_friends"
		};
        // Keeping the object alive preserves the instance reference for code in later scenes.
        DontDestroyOnLoad(gameObject);
	}
  private void FabricInit() {
    AndroidJavaClass clazz = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    AndroidJavaObject jo = clazz.GetStatic<AndroidJavaObject>("currentActivity");
    AndroidJavaClass rootActivity = new AndroidJavaClass("com.jalberix.littleheromm.RootActivity");
    rootActivity.CallStatic("launchActivity",new object[]{jo});
  }
	/// <summary>
	/// Runs in the editor when inspector values change, so instance is set even before Awake has
	/// run.
	/// </summary>
	void OnValidate(){
		instance = this;
	}
	/// <summary>
	/// The device type is fixed to "android" here, so the iOS memory multiplier in ParticleQuality
	/// only takes effect if deviceType holds "ios".
	/// </summary>
	void switchDevice(){
    deviceID = SystemInfo.deviceUniqueIdentifier;
    deviceType = "android";
	}
	/// <summary>
	/// Public so it can be re-run after Server or the localization language changes; every derived
	/// URL is rebuilt from BaseUrl. An unrecognised value leaves BaseUrl empty, so SiteUrl becomes
	/// just "index.php/".
	/// </summary>
	public void switchServer(){
    switch (Server) {
			case SERVER.Development:
				BaseUrl = "https://dev.example/core_dev/application/mobile2014/public/";
				break;
      case SERVER.Stage:
				BaseUrl = "http://api.example/maingame/";
				break;
      case SERVER.Production:
				BaseUrl = "http://api.example/maingame/";
				break;
			default:
				BaseUrl = string.Empty;
				break;
		}
		SiteUrl = BaseUrl + "index.php/";
		ImageUrl = BaseUrl + "assets/images/default/" + deviceType + "/";
		// The language is read at call time, so a later language switch leaves AssetUrl stale
		// until switchServer runs again.
		AssetUrl = BaseUrl + "assets/images/" + Localization.language + "/";
	}

	/// <summary>
	/// Clears the static reference so callers see null instead of a destroyed component.
	/// </summary>
	void OnDestroy(){
		instance = null;
	}
	/// <summary>
	/// Stored as a 0/1 flag: any positive value saves 1 and zero or negative saves 0, so setting 5
	/// reads back as 1. With nothing saved, the getter returns 1, so the notification is on by
	/// default.
	/// </summary>
	public int NotificationAPFull{
		get{
			return PlayerPrefs.GetInt("NotificationAPFull", 1);
		}
		set{
			if (value > 0){
				PlayerPrefs.SetInt("NotificationAPFull", 1);
			} else {
				PlayerPrefs.SetInt("NotificationAPFull", 0);
			}
		}
	}
	public int NotificationArenaOrbFull{
		get{
			return PlayerPrefs.GetInt("NotificationArenaOrbFull", 1);
		}
		set{
			if (value > 0){
				PlayerPrefs.SetInt("NotificationArenaOrbFull", 1);
			}else{
				PlayerPrefs.SetInt("NotificationArenaOrbFull", 0);
			}
		}
	}
	public int NotificationEvent{
		get{
			return PlayerPrefs.GetInt("NotificationEvent", 1);
		}
		set{
			if (value > 0){
				PlayerPrefs.SetInt("NotificationEvent", 1);
			}else{
				PlayerPrefs.SetInt("NotificationEvent", 0);
			}
		}
	}
	public int NotificationLoginBonus{
		get{
			return PlayerPrefs.GetInt("NotificationLoginBonus", 1);
		}
		set{
			if (value > 0){
				PlayerPrefs.SetInt("NotificationLoginBonus", 1);
			}else{
				PlayerPrefs.SetInt("NotificationLoginBonus", 0);
			}
		}
	}
	/// <summary>
	/// Positive volumes are saved as given with no upper clamp (1.5 stays 1.5), and anything else
	/// is saved as 0. The default is 1 when nothing is stored.
	/// </summary>
	public float BGMVolume{
		get{
			return PlayerPrefs.GetFloat("BGMVolume", 1f);
		}
		set{
			if (value > 0){
				PlayerPrefs.SetFloat("BGMVolume", value);
			}else{
				PlayerPrefs.SetFloat("BGMVolume", 0f);
			}
		}
	}
	public float SFXVolume{
		get{
			return PlayerPrefs.GetFloat("SFXVolume", 1f);
		}
		set{
			if (value > 0){
				PlayerPrefs.SetFloat("SFXVolume", value);
			}else{
				PlayerPrefs.SetFloat("SFXVolume", 0f);
			}
		}
	}
	public int ShowDropItem{
		get{
			return PlayerPrefs.GetInt("ShowDropItem", 1);
		}
		set{
			if (value > 0){
				PlayerPrefs.SetInt("ShowDropItem", 1);
			}else{
				PlayerPrefs.SetInt("ShowDropItem", 0);
			}
		}
	}
	/// <summary>
	/// Assigning "facebook" only logs a message and keeps the previous stored value. Reading with
	/// no key saved returns an empty string.
	/// </summary>
	public string LoginType{
		get{
			return PlayerPrefs.GetString("LoginType");
		}
		set{
			if (value != "facebook"){
				PlayerPrefs.SetString("LoginType", value);
			} else {
				Debug.Log("Login as Facebook depreciated");
			}
		}
	}
	/// <summary>
	/// Persisted as one comma-joined string and split on read. With nothing stored, the getter
	/// returns a list holding one empty string rather than an empty list, and an entry that
	/// contains a comma comes back as several entries.
	/// </summary>
	public List<string> DoNotShowAd{
		get{
			return new List<string>(PlayerPrefs.GetString("DoNotShowAD").Split(new char[]{','}));
		}
		set{
			PlayerPrefs.SetString("DoNotShowAD", string.Join(",", value.ToArray()));
		}
	}
	public string RegisterTime{
		get{
			return PlayerPrefs.GetString("RegisterTime", "0");
		}
		set{
			PlayerPrefs.SetString("RegisterTime", value);
		}
	}
  /// <summary>
  /// On first read it picks a level from system memory and saves it, so later reads reuse that
  /// choice. For example, 1024 MB gives "low" on android (1024 is not above 1536) but "high" on ios
  /// (2048). Exactly 1536 gives "low".
  /// </summary>
  public string ParticleQuality {
    get {
      string result = PlayerPrefs.GetString("ParticleQuality", string.Empty);
      if (result == string.Empty) {
        // Default -- use device specs
                
        int deviceMultiplier = deviceType == "ios" ? 2 : 1;                     // Increase device specs for iOS
        int ram = SystemInfo.systemMemorySize * deviceMultiplier;               // Find the system memory
      
        if (ram > LowMemorySizeForTexture) {                                    // Set accordingly
          result = "high";
        } else {
          result = "low";
        }
        PlayerPrefs.SetString("ParticleQuality", result);                       // Update user settings
      }
      return result;
    }
    set {
      // The value is matched case-insensitively and stored in lower case, so "High" is saved as
      // "high". Any other value throws and leaves the saved setting unchanged.
      switch(value.ToLower()){
        case "high":
        case "low":
        case "off":
          PlayerPrefs.SetString("ParticleQuality", value.ToLower());
          break;
        default:
          throw new System.Exception("Undefined setting ParticleQuality "+value);
      }        
    }
  }

  #pragma warning restore 648
}
