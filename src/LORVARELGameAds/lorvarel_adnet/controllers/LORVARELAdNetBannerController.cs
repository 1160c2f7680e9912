/*
 * Drives a banner view from a stored loader: the show function in bannerShowHideFn loads an ad,
 * puts its texture into the view, pops the canvas in with a scale tween and schedules the next
 * load after showNextBannerAfterXSec, so banners rotate until hidden. hide bumps a counter, hides
 * the canvas, frees the current texture and cancels the scheduled reload. A load that finishes
 * after a hide sees the changed counter and frees its texture instead of showing it. Clicking the
 * download button opens the current ad's click URL.
 */
using System;
using System.Collections.Immutable;
using Smooth.Dispose;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Tween.fun_tween;
using com.beltelor.LORVARELLib.dispose;
using UnityEngine;
using static com.beltelor.LORVARELLib.Functional.F;
using static com.beltelor.LORVARELLib.Tween.fun_tween.TweenManagerExts;

namespace com.beltelor.LORVARELGame.LORVARELGameAds.lorvarel_adnet.controllers {
  public class LORVARELAdNetBannerController {
    private readonly LORVARELAdNetBannerAdView view;
    /// <summary>
    /// Owns the download button subscription.
    /// </summary>
    private readonly DisposableTracker tracker = new DisposableTracker();
    private readonly TweenManager popUpAnim;

    private Option<Config> currentConfig = Option<Config>.None;
    private Option<Ad> currentAd = Option<Ad>.None;

    /// <summary>
    /// Handle of the delayed next load; it starts as an empty disposable so hide can dispose it
    /// before any show.
    /// </summary>
    private IDisposable currentlyShownAdDisposable = emptyDisposable;
    // Counts hides, so a load that completes after one knows that it is stale.
    private int hideCount;
    public readonly BannerShowHideFns bannerShowHideFn;

    public LORVARELAdNetBannerController(LORVARELAdNetBannerAdView view) {
      this.view = view;
      popUpAnim = Tweener.tweenScale(view.image.transform.parent, Vector3.zero, Vector3.one, Eases.elasticOut, 0.9f).
        managed(TweenTime.RealTime, 0);

      view.downloadGameButton.onClick.subscribe(
        tracker, _ => {
          // Does nothing when no ad is shown, since hide clears currentAd.
          foreach (var ad in currentAd) {
            Application.OpenURL(ad.clickUrl);
          }
        }
      );

      // The show function reports success at once, before any texture loads and even when no
      // config is set; those failures are only logged.
      bannerShowHideFn = new BannerShowHideFns(
        () => {
          show();
          return AdShowResult.success;
        },
        hide
      );
    }

    /// <summary>
    /// A new loader only affects the next show, because a running rotation keeps the config it
    /// captured.
    /// </summary>
    public void setAds(Ad.Loader loader) => currentConfig = new Config(loader).some();
    public void clearAds() => currentConfig = Option<Config>.None;

    private bool isActive => view.canvas.gameObject.activeSelf;
    private void setActive(bool b) => view.canvas.gameObject.SetActive(b);

    void show() {
      foreach (var cfg in currentConfig) {
        // Example: a show with hideCount 2 captures 2; a hide makes it 3, so a load finishing
        // afterwards sees 2 != 3 and discards its ad, while a later show captures 3 and starts its
        // own chain.
        var hideCountAtShow = hideCount;
        void load() {
          // A failed load is only logged and schedules no further load, so rotation stops until
          // the next show.
          cfg.loader().onComplete(
            error => {
              Log.d.error(
                new LogEntry(
                  $"Loading texture for {nameof(LORVARELAdNetBannerController)} failed",
                  ImmutableArray<Tpl<string, string>>.Empty,
                  ImmutableArray.Create(t("message", error.s)),
                  context: error.context
                )
              );
            },
            ad => {
              // Hidden while loading: the ad is freed instead of shown.
              if (hideCountAtShow != hideCount) {
                ad.texture.Dispose();
                return;
              }

              // The previous texture is freed only once its replacement has arrived, so the view
              // is not left pointing at a freed texture during rotation.
              foreach (var prevAd in currentAd) {
                prevAd.texture.Dispose();
              }

              currentAd = ad.some();
              view.image.texture = ad.texture.value;

              // The pop-up plays only for the first ad after the canvas was inactive; rotated
              // banners swap in without animation.
              if (!isActive) {
                setActive(true);
                popUpAnim.play();
              }

              // load re-schedules itself here, one load per interval; the handle is overwritten
              // each time, so hide cancels only the latest pending delay.
              currentlyShownAdDisposable = ASync.WithDelay(view.showNextBannerAfterXSec, load);
            }
          );
        }

        load();
        return;
      }

      Log.d.error($"Trying to show {nameof(LORVARELAdNetBannerController)}, but configuration was not set for it!");
    }

    void hide() {
      // Incremented first so any load still in flight is already stale before teardown.
      hideCount++;
      setActive(false);

      // Rewinding resets the scale tween, so the next show pops up from zero again.
      popUpAnim.rewind();
      foreach (var ad in currentAd) {
        ad.texture.Dispose();
        currentAd = currentAd.none;
      }
      // Cancels the pending rotation; a load already in flight still completes, but frees its ad.
      currentlyShownAdDisposable.Dispose();
    }

    /// <summary>
    /// Equality and hash go by the loader delegate alone.
    /// </summary>
    struct Config : IEquatable<Config> {
      public readonly Ad.Loader loader;

      public Config(Ad.Loader loader) {
        this.loader = loader;
      }

      public override string ToString() => $"{nameof(Config)}(loader: {loader})";
      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          // Since hashCode starts at 0, (0 * 397) ^ h is just h, the loader's hash, or 0 for a
          // null loader.
          hashCode = (hashCode * 397) ^ (loader != null ? loader.GetHashCode() : 0);
          return hashCode;
        }
      }
      public bool Equals(Config other) => Equals(loader, other.loader);
      public override bool Equals(object obj) =>
        !ReferenceEquals(null, obj) &&
        (obj is Config && Equals((Config) obj));
      public static bool operator ==(Config left, Config right) => left.Equals(right);
      public static bool operator !=(Config left, Config right) => !left.Equals(right);
    }

    /// <summary>
    /// One loaded banner: its disposable texture and the URL the download button opens; Loader
    /// returns a future of either an error message or such an ad.
    /// </summary>
    public struct Ad : IEquatable<Ad> {
      public delegate Future<Either<ErrorMsg, Ad>> Loader();

      public readonly IDisposable<Texture2D> texture;
      public readonly Url clickUrl;

      public Ad(IDisposable<Texture2D> texture, Url clickUrl) {
        this.texture = texture;
        this.clickUrl = clickUrl;
      }

      public override string ToString() => $"{nameof(Ad)}(texture: {texture}, clickUrl: {(string) clickUrl})";
      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          hashCode = (hashCode * 397) ^ (texture != null ? texture.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ clickUrl.GetHashCode();
          return hashCode;
        }
      }
      public bool Equals(Ad other) => Equals(texture, other.texture) && clickUrl.Equals(other.clickUrl);
      public override bool Equals(object obj) =>
        !ReferenceEquals(null, obj) &&
        (obj is Ad && Equals((Ad) obj));
      public static bool operator ==(Ad left, Ad right) => left.Equals(right);
      public static bool operator !=(Ad left, Ad right) => !left.Equals(right);
    }
  }
}
