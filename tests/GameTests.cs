/*
 * Checks game-side code on the engine here: how the analytics fan-out routes events by the
 * interfaces they implement, the delayed trigger firing its events, which ad networks the ads
 * controllers resolve and what they log, the banner controller showing, rotating, opening and
 * freeing ads, and the PZAndroid calls reaching Java only on Android. Recorder and Crunchy stages
 * capture what the fan-out passes on. Several tests set Log.@default to a RecordingLog and then
 * read its entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.modules.code_events.Events;
using Assets.modules.code_events.Triggers;
using Smooth.Dispose;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.LORVARELGameAds;
using com.beltelor.LORVARELGame.LORVARELGameAds.lorvarel_adnet.controllers;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELGame.utilities.packetzoom;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static Support;

public class GameTests {
  /// <summary>
  /// Keeps every event it gets, in order of arrival.
  /// </summary>
  class Recorder<A> : LORVARELAnalyticsPipelineStage<A> {
    public readonly List<A> got = new List<A>();
    public void report(A data) => got.Add(data);
  }

  /// <summary>
  /// Hands back the same LazyVal on every call, so Assert.Same can tell whether the fan-out
  /// returned this stage's result.
  /// </summary>
  class Crunchy : LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>> {
    public readonly LazyVal<Future<bool>> result = F.lazyLift(Future.successful(true));
    public LazyVal<Future<bool>> report(ICrunchyEvent data) => result;
  }

  /// <summary>
  /// Implements the ga, firebase and facebook kinds but not ICrunchyEvent, so this event is routed
  /// only to those three stages.
  /// </summary>
  class GaFirebaseFacebookEvent : IConvertableToGA, IFirebaseEvent, IFacebookEvent { }
  class CrunchyFlurryEvent : ICrunchyEvent, IFlurryEvent { }

  [Fact]
  public void fanOutRoutesEachEventToTheBackendsOfItsKinds() {
    var (ga, firebase, flurry, facebook, crunchy) = (
      new Recorder<IConvertableToGA>(), new Recorder<IFirebaseEvent>(), new Recorder<IFlurryEvent>(),
      new Recorder<IFacebookEvent>(), new Crunchy()
    );
    var fanOut = new LORVARELAnalyticsFanOut(ga, firebase, flurry, crunchy, facebook.some<LORVARELAnalyticsPipelineStage<IFacebookEvent>>());
    // Built on the same recorders but without a facebook stage, so events reported here add to the
    // same lists.
    var noFacebook = new LORVARELAnalyticsFanOut(ga, firebase, flurry, crunchy, Option<LORVARELAnalyticsPipelineStage<IFacebookEvent>>.None);
    var (gaEvent, crunchyEvent) = (new GaFirebaseFacebookEvent(), new CrunchyFlurryEvent());

    // A gaEvent never reaches the crunchy stage. The crunchy value kept here is then compared with
    // the one the other fan-out returns.
    var unsubmitted = fanOut.report(gaEvent).crunchy;
    Assert.Same(crunchy.result, fanOut.report(crunchyEvent).crunchy);
    // Both fan-outs must return the very same object for an event that skips crunchy.
    Assert.Same(unsubmitted, noFacebook.report(gaEvent).crunchy);
    // gaEvent was reported through both fan-outs, so ga and firebase hold it twice. Only fanOut
    // has a facebook stage, so facebook holds it once.
    Assert.Equal(new IAnalyticsEvent[] {gaEvent, gaEvent}, ga.got);
    Assert.Equal(new IAnalyticsEvent[] {gaEvent, gaEvent}, firebase.got);
    Assert.Equal(new IAnalyticsEvent[] {gaEvent}, facebook.got);
    Assert.Equal(new IAnalyticsEvent[] {crunchyEvent}, flurry.got);
    var completed = false;
    // Registering a callback must not run it: the value returned for events that skip crunchy is
    // not complete here.
    unsubmitted.strict.onComplete(_ => completed = true);
    Assert.False(completed);
  }

  [Fact]
  public void delayedTriggerFiresItsEventsAfterTheDelay() {
    var go = new GameObject();
    // The GameObject here runs OnEnable as soon as a component is added to an active object, so it
    // is switched off until the private fields are set.
    go.SetActive(false);
    var trigger = go.AddComponent<UnityEventDelayed>();
    var fired = new CountdownEvent(2);
    var codeEvent = new CodeEvent();
    codeEvent.invoked += () => fired.Signal();
    var unityEvent = new UnityEvent();
    unityEvent.AddListener(() => fired.Signal());
    // The fields are private, so they are set through reflection: a 0.2 second delay, one
    // CodeEvent and one UnityEvent.
    foreach (var (field, value) in new (string, object)[] {
      ("delaySeconds", 0.2f), ("codeEvents", new[] {codeEvent}), ("unityEvent", unityEvent)
    })
      typeof(UnityEventDelayed).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(trigger, value);

    go.SetActive(true);
    // Both signals are still pending right after OnEnable, so nothing may fire at once. Each of
    // the two events must then fire within ten seconds.
    Assert.Equal(2, fired.CurrentCount);
    Assert.True(fired.Wait(TimeSpan.FromSeconds(10)));
  }

  [Fact]
  public void adsControllersResolveTheConfiguredNetworks() {
    // Runs twice, with and without matching subversions, each time with a new RecordingLog as the
    // default log.
    foreach (var subversionsMatch in new[] {true, false}) {
      var log = new RecordingLog();
      Log.@default = log;
      var resolved = 0;
      // The waterfall lists Amazon twice and OGury once. Only Amazon has a banner factory, there
      // is no interstitial config, and the rewarded map is empty.
      var waterfall = new WaterfallConfig(
        ImmutableArray.Create(AdNetwork.Amazon, AdNetwork.Amazon, AdNetwork.OGury), new AdWaterfallControllerConfig()
      );
      var controllers = new LORVARELAdsControllersReal(new LORVARELAdsControllersArgs(
        new NoOpTiming(),
        new AdsConfig(
          new BannerConfig(waterfall, () => Option<BannerShowHideFns>.None).some(), Option<InterstitialConfig>.None,
          new RewardedConfig(waterfall).some(), subversionsMatch
        ),
        null,
        new Dictionary<AdNetwork, LazyVal<AdNetworkFns<BannerShowHideFns>>> {
          [AdNetwork.Amazon] = F.lazy(() => {
            // Counts how many times the lazy Amazon factory runs.
            resolved++;
            return new AdNetworkFns<BannerShowHideFns>(new AdWaterfallInit<BannerShowHideFns>(AdNetwork.Amazon, null));
          })
        },
        new Dictionary<AdNetwork, LazyVal<AdNetworkFns<ShowInterstitialFn>>>(),
        new Dictionary<AdNetwork, LazyVal<AdNetworkFns<ShowRewardedFn>>>()
      ));

      // Amazon is listed twice but its factory must run only once.
      Assert.Equal(1, resolved);
      var banner = (AdWaterfallController<BannerShowHideFns>) controllers.banner.__unsafeGetValue;
      // The banner waterfall must keep a single Amazon init and drop OGury, which has no factory.
      Assert.Equal(new[] {AdNetwork.Amazon}, banner.inits.Select(i => i.network));
      Assert.True(controllers.interstitial.isNone);
      Assert.Empty(((AdWaterfallController<ShowRewardedFn>) controllers.rewarded.__unsafeGetValue).inits);
      // Expects three entries above DEBUG, whose second space-separated words are [OGury],
      // [Amazon] and [OGury]. They are ERROR when subversions match and INFO when they don't.
      Assert.Equal(
        new[] {"[OGury]", "[Amazon]", "[OGury]"}.Select(n => (subversionsMatch ? Log.Level.ERROR : Log.Level.INFO, n)),
        log.entries.Where(e => e.level > Log.Level.DEBUG).Select(e => (e.level, e.entry.message.Split(' ')[1]))
      );
    }
  }

  [Fact]
  public void bannerShowsRotatesOpensTheClickUrlAndHides() {
    var log = new RecordingLog();
    Log.@default = log;
    var canvas = new GameObject();
    canvas.SetActive(false);
    var popUp = new GameObject();
    var view = new GameObject().AddComponent<LORVARELAdNetBannerAdView>();
    view.canvas = canvas.AddComponent<Canvas>();
    view.image = new GameObject().AddComponent<RawImage>();
    // The image sits under popUp, whose scale is checked for the pop-up animation.
    view.image.transform.parent = popUp.transform;
    view.downloadGameButton = new GameObject().AddComponent<Button>();
    view.showNextBannerAfterXSec = 0.5f;
    var controller = new LORVARELAdNetBannerController(view);

    // Showing before any ads are set must log exactly one error and leave the canvas off.
    controller.bannerShowHideFn.show();
    Assert.Equal(Log.Level.ERROR, Assert.Single(log.entries).level);
    Assert.False(canvas.activeSelf);

    var loaded = 0;
    var disposed = new List<int>();
    // Makes an ad whose texture is n by n and whose disposal records n. So the texture width tells
    // which ad is shown, and disposed tells which ads were freed and in what order.
    LORVARELAdNetBannerController.Ad ad(int n) => new LORVARELAdNetBannerController.Ad(
      Disposable<Texture2D>.Borrow(new Texture2D(n, n), _ => disposed.Add(n)), new Url("https://example.com/game")
    );
    // Each load gives the next number, 1, 2, 3 and so on. Interlocked keeps the count right if
    // loads come from a timer thread.
    controller.setAds(() =>
      Future.successful<Either<ErrorMsg, LORVARELAdNetBannerController.Ad>>(ad(Interlocked.Increment(ref loaded)))
    );
    controller.bannerShowHideFn.show();
    Assert.Equal(1, view.image.texture.width);
    Assert.True(canvas.activeSelf);
    // The scale grows over time, so the test polls until it passes 0.5, and then until the second
    // ad replaces the first.
    waitFor(() => popUp.transform.localScale.x > 0.5f);
    waitFor(() => view.image.texture.width == 2);
    // Rotating to ad 2 must free ad 1.
    Assert.Equal(new[] {1}, disposed);

    // Opening a URL prints it to the console here, so the captured text must contain the ad's URL.
    Assert.Contains("https://example.com/game", console(() => view.downloadGameButton.onClick.Invoke()));
    controller.bannerShowHideFn.hide();
    Assert.False(canvas.activeSelf);
    // Hiding must reset the pop-up scale to 0 and free ad 2, the one on screen.
    Assert.Equal(0, popUp.transform.localScale.x);
    Assert.Equal(new[] {1, 2}, disposed);

    // An ad that finishes loading after hide is freed, not shown.
    var pending = new Future<Either<ErrorMsg, LORVARELAdNetBannerController.Ad>>();
    controller.setAds(() => pending);
    controller.bannerShowHideFn.show();
    controller.bannerShowHideFn.hide();
    pending.complete(ad(9));
    Assert.False(canvas.activeSelf);
    // Ad 9 arrives only after hide, so it must be freed and the canvas must stay off.
    Assert.Equal(new[] {1, 2, 9}, disposed);
  }

  [Fact]
  public void packetZoomCallsJavaOnAndroidOnly() {
    // Makes the three PZAndroid calls with a fixed app id and key.
    void callAll() {
      var data = new PacketZoomBakedData("app-1", "key-1");
      PZAndroid.SetEnabled(true);
      PZAndroid.Init(data.appId, data.apiKey);
      PZAndroid.EnableDebugLogs();
    }

    // The engine here reports LinuxPlayer by default, so no Java call may be printed.
    Assert.Equal("", console(callAll));
    Application.platform = RuntimePlatform.Android;
    try {
      var output = console(callAll);
      // Each Java call prints as "Java: class.member(args)". A C# true prints as True, and
      // currentActivity prints as its class name and field name.
      Assert.Contains("com.packetzoom.speed.PacketZoomClient.setEnabled(True)", output);
      Assert.Contains("com.packetzoom.speed.PacketZoomClient.init(com.unity3d.player.UnityPlayer.currentActivity, app-1, key-1)", output);
      Assert.Contains("com.packetzoom.speed.PacketZoomClient.setLogLevel(com.packetzoom.speed.PZLogLevel.pzlogDEBUG1)", output);
    }
    finally {
      // Restores the default platform even if an assertion fails, so later tests don't take the
      // Android paths.
      Application.platform = RuntimePlatform.LinuxPlayer;
    }
  }
}
