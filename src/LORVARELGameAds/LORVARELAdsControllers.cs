/*
 * Defines the inputs and outputs for building ad controllers. The args carry timing, config and
 * analytics. For each ad type they also carry a dictionary from network to a lazily built
 * AdNetworkFns. The controllers interface exposes an optional waterfall per ad type. unlazyfy
 * forces one network's lazy init, logging the network's name first when debug logging is on.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;

namespace com.beltelor.LORVARELGame.LORVARELGameAds {
  public interface LORVARELAdsControllers {
    /// <summary>
    /// Each ad type may have no controller, so all three are Options.
    /// </summary>
    Option<IAdWaterfallController<BannerShowHideFns>> banner { get; }
    Option<IAdWaterfallController<ShowInterstitialFn>> interstitial { get; }
    Option<IAdWaterfallController<ShowRewardedFn>> rewarded { get; }
  }

  /// <summary>What a network offers to a waterfall of one ad type.</summary>
  public class AdNetworkFns<A> {
    public readonly AdWaterfallInit<A> init;
    public AdNetworkFns(AdWaterfallInit<A> init) { this.init = init; }
  }

  public class LORVARELAdsControllersArgs {
    public readonly ITiming timing;
    public readonly AdsConfig config;
    public readonly LORVARELAnalyticsPipelineStage<IAnalyticsEvent> analytics;
    /// <summary>
    /// Values are lazy, so a network's functions are built only when something reads strict on its
    /// entry.
    /// </summary>
    public readonly IDictionary<AdNetwork, LazyVal<AdNetworkFns<BannerShowHideFns>>> bannerFns;
    public readonly IDictionary<AdNetwork, LazyVal<AdNetworkFns<ShowInterstitialFn>>> interstitialFns;
    public readonly IDictionary<AdNetwork, LazyVal<AdNetworkFns<ShowRewardedFn>>> rewardedFns;

    public LORVARELAdsControllersArgs(
      ITiming timing, AdsConfig config, LORVARELAnalyticsPipelineStage<IAnalyticsEvent> analytics,
      IDictionary<AdNetwork, LazyVal<AdNetworkFns<BannerShowHideFns>>> bannerFns,
      IDictionary<AdNetwork, LazyVal<AdNetworkFns<ShowInterstitialFn>>> interstitialFns,
      IDictionary<AdNetwork, LazyVal<AdNetworkFns<ShowRewardedFn>>> rewardedFns
    ) {
      this.timing = timing;
      this.config = config;
      this.analytics = analytics;
      this.bannerFns = bannerFns;
      this.interstitialFns = interstitialFns;
      this.rewardedFns = rewardedFns;
    }
  }

  public static class LORVARELAdsImpl {
    public static AdWaterfallInit<A> unlazyfy<A>(AdNetwork network, LazyVal<AdWaterfallInit<A>> lazyInit, ILog log) {
      // The isDebug check comes first so the interpolated message is built only when it will be
      // logged; the message is logged on every call, whether or not the value was already forced.
      if (log.isDebug()) log.debug($"Initializing {network}");
      return lazyInit.strict;
    }
  }
}
