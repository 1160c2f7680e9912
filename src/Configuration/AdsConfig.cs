/*
 * Ad configuration in which each ad type's config is optional, and None means that ad type is not
 * configured. Every type's config wraps a WaterfallConfig: an array of networks plus controller
 * settings. Banner and interstitial configs also carry a function that may produce a fallback ad.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Configuration {
  public enum AmazonAdSize : byte {
    SIZE_320x50, SIZE_300x250, SIZE_600x90, SIZE_728x90, SIZE_1024x50, SIZE_AUTO, SIZE_AUTO_NO_SCALE
  }

  public class AdWaterfallControllerConfig { }

  public class WaterfallConfig {
    /// <summary>
    /// A default ImmutableArray passed in here throws when enumerated, unlike an empty one.
    /// </summary>
    public readonly ImmutableArray<AdNetwork> networks;
    public readonly AdWaterfallControllerConfig controllerConfig;

    public WaterfallConfig(ImmutableArray<AdNetwork> networks, AdWaterfallControllerConfig controllerConfig) {
      this.networks = networks;
      this.controllerConfig = controllerConfig;
    }
  }

  public class BannerConfig {
    public readonly WaterfallConfig waterfallConfig;
    /// <summary>
    /// The fallback is a function, so it runs on each call and may give None.
    /// </summary>
    public readonly Fn<Option<BannerShowHideFns>> retrieveFallbackBanner;

    public BannerConfig(WaterfallConfig waterfallConfig, Fn<Option<BannerShowHideFns>> retrieveFallbackBanner) {
      this.waterfallConfig = waterfallConfig;
      this.retrieveFallbackBanner = retrieveFallbackBanner;
    }
  }

  public class InterstitialConfig {
    public readonly WaterfallConfig waterfallConfig;
    public readonly Fn<Option<ShowInterstitialFn>> retrieveFallbackInterstitial;

    public InterstitialConfig(WaterfallConfig waterfallConfig, Fn<Option<ShowInterstitialFn>> retrieveFallbackInterstitial) {
      this.waterfallConfig = waterfallConfig;
      this.retrieveFallbackInterstitial = retrieveFallbackInterstitial;
    }
  }

  public class RewardedConfig {
    /// <summary>
    /// Unlike the banner and interstitial configs, the rewarded config carries no fallback
    /// function.
    /// </summary>
    public readonly WaterfallConfig waterfallConfig;
    public RewardedConfig(WaterfallConfig waterfallConfig) { this.waterfallConfig = waterfallConfig; }
  }

  public class AdsConfig {
    public readonly Option<BannerConfig> banner;
    public readonly Option<InterstitialConfig> interstitials;
    public readonly Option<RewardedConfig> rewarded;
    /// <summary>
    /// The flag is only stored here.
    /// </summary>
    public readonly bool clientAndConfigSubversionsMatch;

    public AdsConfig(
      Option<BannerConfig> banner, Option<InterstitialConfig> interstitials, Option<RewardedConfig> rewarded,
      bool clientAndConfigSubversionsMatch
    ) {
      this.banner = banner;
      this.interstitials = interstitials;
      this.rewarded = rewarded;
      this.clientAndConfigSubversionsMatch = clientAndConfigSubversionsMatch;
    }
  }
}
