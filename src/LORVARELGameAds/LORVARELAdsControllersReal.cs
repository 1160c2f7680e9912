/*
 * Builds the banner, interstitial and rewarded waterfall controllers from the ads configuration,
 * each only when its config section is present, otherwise leaving that property None. For each ad
 * type, every configured network is looked up through unlazyfy in that type's dictionary of lazy
 * network setups. Networks missing from the dictionary are logged and dropped, so a controller
 * receives only the inits that were found. Each step runs in a named timing frame scope, nested by
 * ad type, then waterfall or controller, then per network.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using static com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.LORVARELGame.LORVARELGameAds {
  /// <summary>
  /// The three properties are get-only, so they are set once in the constructor and keep their
  /// values afterwards.
  /// </summary>
  public class LORVARELAdsControllersReal : LORVARELAdsControllers {
    public Option<IAdWaterfallController<BannerShowHideFns>> banner { get; }
    public Option<IAdWaterfallController<ShowInterstitialFn>> interstitial { get; }
    public Option<IAdWaterfallController<ShowRewardedFn>> rewarded { get; }

    public LORVARELAdsControllersReal(LORVARELAdsControllersArgs args) {
      using (args.timing.frameScope("banner WF")) {
        banner =
          args.config.banner.map<IAdWaterfallController<BannerShowHideFns>>(cfg => {
            var bannerWFLog = Log.@default.withScope("banner WF");
            IEnumerable<AdWaterfallInit<BannerShowHideFns>> initsBanner;
            using (args.timing.frameScope("waterfall")) {
              // unlazyfy yields an Option per network, and flatten drops the None results of
              // networks that were not in the dictionary.
              initsBanner = cfg.waterfallConfig.networks.mapDistinct(
                n => unlazyfy(n, args.bannerFns, a => a.init, bannerWFLog,
                  args.config.clientAndConfigSubversionsMatch, args.timing)
              ).flatten();
            }
            using (args.timing.frameScope("controller")) {
              // The banner fallback comes from the config's retrieveFallbackBanner, while rewarded
              // passes a function that always returns None.
              return new AdWaterfallController<BannerShowHideFns>(
                initsBanner,
                cfg.waterfallConfig.controllerConfig,
                AdFetchReport_.create(args.analytics, AdType.Banner),
                bannerWFLog,
                cfg.retrieveFallbackBanner,
                args.timing
              );
            }
          });
      }

      using (args.timing.frameScope("interstitial WF")) {
        interstitial =
          args.config.interstitials.map<IAdWaterfallController<ShowInterstitialFn>>(cfg => {
            var interstitialWFLog = Log.@default.withScope("interstitial WF");
            IEnumerable<AdWaterfallInit<ShowInterstitialFn>> inits;
            using (args.timing.frameScope("waterfall")) {
              inits = cfg.waterfallConfig.networks.mapDistinct(
                n => unlazyfy(n, args.interstitialFns, a => a.init, interstitialWFLog,
                  args.config.clientAndConfigSubversionsMatch, args.timing)
              ).flatten();
            }
            using (args.timing.frameScope("controller")) {
              // Fetches are reported under AdType.Interstitial, and the fallback comes from
              // cfg.retrieveFallbackInterstitial.
              return new AdWaterfallController<ShowInterstitialFn>(inits, cfg.waterfallConfig.controllerConfig,
                AdFetchReport_.create(args.analytics, AdType.Interstitial), interstitialWFLog,
                cfg.retrieveFallbackInterstitial, args.timing);
            }
          });
      }
      using (args.timing.frameScope("rewarded WF")) {
        rewarded =
          args.config.rewarded.map<IAdWaterfallController<ShowRewardedFn>>(cfg => {
            var rewardedWFLog = Log.@default.withScope("rewarded WF");
            IEnumerable<AdWaterfallInit<ShowRewardedFn>> inits;
            using (args.timing.frameScope("waterfall")) {
              inits = cfg.waterfallConfig.networks.mapDistinct(
                n => unlazyfy(n, args.rewardedFns, a => a.init, rewardedWFLog,
                  args.config.clientAndConfigSubversionsMatch, args.timing)
              ).flatten();
            }
            using (args.timing.frameScope("controller")) {
              return new AdWaterfallController<ShowRewardedFn>(
                inits, cfg.waterfallConfig.controllerConfig,
                AdFetchReport_.create(args.analytics, AdType.Rewarded), rewardedWFLog,
                // Rewarded ad does not have a fallback.
                () => Option<ShowRewardedFn>.None,
                args.timing
              );
            }
          });
      }
    }

    /// <summary>
    /// Turns one network's lazy setup into a waterfall init, or returns None; extractor picks the
    /// init out of the setup value, and subVersionIsLatest only sets the log level of a miss.
    /// </summary>
    static Option<AdWaterfallInit<B>> unlazyfy<A, B>(
      AdNetwork network,
      System.Collections.Generic.IDictionary<AdNetwork, LazyVal<A>> dict,
      Fn<A, AdWaterfallInit<B>> extractor,
      ILog log, bool subVersionIsLatest, ITiming timing
    ) {
      // dict.get yields an Option, so this loop runs at most once and returns from inside it on a
      // hit.
      foreach (var val in dict.get(network)) {
        using (timing.frameScope($"unlazyfy {network}")) {
          // The lazy value is mapped, not forced here; LORVARELAdsImpl.unlazyfy receives the
          // network and log to resolve it.
          return LORVARELAdsImpl.unlazyfy(network, val.lazyMap(extractor), log).some();
        }
      }

      // A missing network is logged as ERROR when client and config subversions match, and as INFO
      // when they do not.
      var lvl = subVersionIsLatest ? Log.Level.ERROR : Log.Level.INFO;
      // willLog is checked first so the dictionary's debug string is only built when the entry
      // will be written.
      if (log.willLog(lvl)) log.log(lvl,
        new LogEntry(
          $"AdNetwork: [{network}] is not in the dictionary",
          ImmutableArray.Create(t("subVersionIsLatest", subVersionIsLatest.ToString())),
          ImmutableArray.Create(t("known-networks", dict.asDebugString()))
        )
      );
      return Option<AdWaterfallInit<B>>.None;
    }
  }
}
