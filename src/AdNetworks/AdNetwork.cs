/*
 * Shared ad vocabulary: which network serves an ad, which ad type it is, and what showing one
 * returned, plus the callbacks that show banners and full-screen ads. BannerShowHideFns pairs a
 * banner's show function with its hide action, and AdFetchReport ties an analytics stage to the ad
 * type being fetched.
 */
using System;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public enum AdNetwork : byte { Amazon, OGury, LORVARELAdNet }

  public enum AdType : byte { Banner, Interstitial, Rewarded }

  /// <summary>
  /// With success as its only member, a show function can report nothing but success.
  /// </summary>
  public enum AdShowResult : byte { success }

  public static class AmazonAdNet {
    /// <summary>
    /// Its members match AmazonAdSize in Configuration name for name and in order, so equal names
    /// share the same byte values.
    /// </summary>
    public enum AdSizeJava : byte {
      SIZE_320x50, SIZE_300x250, SIZE_600x90, SIZE_728x90, SIZE_1024x50, SIZE_AUTO, SIZE_AUTO_NO_SCALE
    }
  }

  public delegate AdShowResult ShowInterstitialFn();
  public delegate AdShowResult ShowRewardedFn();

  public class BannerShowHideFns {
    public readonly Fn<AdShowResult> show;
    public readonly Action hide;

    public BannerShowHideFns(Fn<AdShowResult> show, Action hide) {
      this.show = show;
      this.hide = hide;
    }
  }

  public class AdFetchReport {
    public readonly LORVARELAnalyticsPipelineStage<IAnalyticsEvent> analytics;
    public readonly AdType adType;

    public AdFetchReport(LORVARELAnalyticsPipelineStage<IAnalyticsEvent> analytics, AdType adType) {
      this.analytics = analytics;
      this.adType = adType;
    }
  }

  public static class AdFetchReport_ {
    public static AdFetchReport create(LORVARELAnalyticsPipelineStage<IAnalyticsEvent> analytics, AdType adType) =>
      new AdFetchReport(analytics, adType);
  }
}
