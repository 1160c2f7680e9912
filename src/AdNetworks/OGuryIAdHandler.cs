/*
 * Turns ad lifecycle callbacks, tied to the Java interface name passed to the base listener, into
 * C# events, and wraps a Java ad handler object.
 */
using System;
using com.beltelor.LORVARELLib.Android.Ads;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  internal class OGuryIAdHandlerBridge : BaseAdListener {
    public OGuryIAdHandlerBridge() : base("com.beltelor.ogury.IAdHandlerBridge") { }

    public event Action adAvailable, adNotAvailable, adLoaded, adClosed, adDisplayed, adExpired;
    public event Act<int> adError;

    /// <summary>
    /// Unlike the handlers below, this one is public, so C# code can also raise the expiry event.
    /// </summary>
    public void onAdExpired() => invoke(() => adExpired);

    /// <summary>
    /// Nothing in C# calls these handlers. Each passes a lambda rather than the event itself, so
    /// subscribers are read only when that lambda runs.
    /// </summary>
    [UsedImplicitly] void onAdAvailable() => invoke(() => adAvailable);
    [UsedImplicitly] void onAdNotAvailable() => invoke(() => adNotAvailable);
    [UsedImplicitly] void onAdLoaded() => invoke(() => adLoaded);
    [UsedImplicitly] void onAdClosed() => invoke(() => adClosed);
    [UsedImplicitly] void onAdError(int errorCode) => invoke(() => adError, errorCode);
    [UsedImplicitly] void onAdDisplayed() => invoke(() => adDisplayed);
  }

  /// <summary>
  /// Adds no members; all behavior comes from the Binding base around the given Java object.
  /// </summary>
  internal class OGuryAdHandlerBridge : com.beltelor.LORVARELLib.Android.Bindings.Binding {
    public OGuryAdHandlerBridge(AndroidJavaObject java) : base(java) { }
  }
}
