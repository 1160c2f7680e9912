/*
 * Wraps the PacketZoom Android Java client through Unity's Java bridge, giving static calls to
 * initialize it, switch it on or off, and turn on debug logging. Each method first checks the
 * running platform and returns at once on anything but Android, so callers need no platform check
 * of their own.
 */
using UnityEngine;

namespace com.beltelor.LORVARELGame.utilities.packetzoom {
  public class PZAndroid {
    public static void SetEnabled(bool enabled) {
      if (Application.platform != RuntimePlatform.Android) return;
      AndroidJavaClass packetZoom = 
        new AndroidJavaClass("com.packetzoom.speed.PacketZoomClient");

      packetZoom.CallStatic("setEnabled", enabled);
    }

    public static void Init(string appId, string apiKey) {
      if (Application.platform != RuntimePlatform.Android) return;
      AndroidJavaClass unityPlayer = 
        new AndroidJavaClass("com.unity3d.player.UnityPlayer");

      // Reads UnityPlayer's static currentActivity field, which is passed as the first argument to
      // the Java init call.
      AndroidJavaObject activity = 
        unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

      AndroidJavaClass packetZoomClient = 
        new AndroidJavaClass("com.packetzoom.speed.PacketZoomClient");
    
      packetZoomClient.CallStatic("init",
        activity, appId, apiKey);
    }

    public static void EnableDebugLogs() {
      if (Application.platform != RuntimePlatform.Android) return;
      AndroidJavaClass logLevelClass = new AndroidJavaClass("com.packetzoom.speed.PZLogLevel");
      // Reads the static field as a Java object and passes it unchanged to setLogLevel.
      AndroidJavaObject logLevel = logLevelClass.GetStatic<AndroidJavaObject>("pzlogDEBUG1");
      AndroidJavaClass packetZoomClient = new AndroidJavaClass("com.packetzoom.speed.PacketZoomClient");
      packetZoomClient.CallStatic("setLogLevel", logLevel);
    }
  }
} 
