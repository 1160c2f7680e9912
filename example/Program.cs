// The example: plays the Unity host's part for the in-house banner, against the ad server stand-in.
using System;
using System.IO;
using System.Threading;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net;
using com.beltelor.LORVARELGame.LORVARELGameAds.lorvarel_adnet.controllers;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Logger;
using InHouseAdServer;
using UnityEngine;
using UnityEngine.UI;

static class Program {
  /// <summary>
  /// Blocks until the future completes, handing the value over through an event because the
  /// callback need not run on the calling thread; if nothing arrives within 10 seconds it throws
  /// TimeoutException.
  /// </summary>
  static A wait<A>(Future<A> future) {
    var done = new ManualResetEventSlim();
    var result = default(A);
    future.onComplete(a => {
      result = a;
      done.Set();
    });
    if (!done.Wait(TimeSpan.FromSeconds(10))) throw new TimeoutException("The future did not complete");
    return result;
  }

  static void Main() {
    // The server serves the "data" folder next to the binary and is disposed when Main returns.
    using var server = new AdServer(Path.Combine(AppContext.BaseDirectory, "data"));
    Console.WriteLine($"1. Ad server stand-in at {server.baseUrl}");
    var log = Log.@default;

    // fetch is given the POST sender and returns a Fetch that is called at once; ad => ad passes
    // the response through unchanged, relying on its implicit conversion into the Right side of
    // the Either.
    var fetched = wait(ServerFetch.fetch<ServerAPI.AdServerResponse>(ServerFetch.unityWebRequestPost)(
      new FetchArgs(new FetchStaticArgs(new Url(server.baseUrl)), AdType.Banner), ad => ad, log
    ).future);
    if (fetched.isLeft || fetched.__unsafeGetRight.isNone) {
      Console.WriteLine($"2. No ad fetched: {(fetched.isLeft ? fetched.__unsafeGetLeft.message : "none served")}");
      return;
    }
    // Both unsafe getters are reached only after the check above ruled out Left and None.
    var ad = fetched.__unsafeGetRight.__unsafeGetValue;
    Console.WriteLine($"2. Fetched an ad: image {ad.imageUrl}, click {ad.clickUrl}");

    // strict forces the lazy cache here, and the same cache value is reused by the controller's
    // image loader below.
    var cache = FileManagement.bannersCache.strict;
    var image = wait(FileManagement.downloadStaticImage(cache, ad.imageUrl, log).future);
    // A failed download is only printed and the run goes on, because the controller downloads the
    // image again through the same cache.
    Console.WriteLine(image.fold(
      error => $"3. Image download failed: {error.s}",
      texture => $"3. Image downloaded into {cache.__unsafeGetValue.root}: texture {texture.value.width}x{texture.value.height}"
    ));

    var canvas = new GameObject();
    // The canvas starts inactive, so the "canvas active" values printed later show what showing
    // and hiding did to it.
    canvas.SetActive(false);
    var popUp = new GameObject();
    var view = new GameObject().AddComponent<LORVARELAdNetBannerAdView>();
    view.canvas = canvas.AddComponent<Canvas>();
    view.image = new GameObject().AddComponent<RawImage>();
    view.image.transform.parent = popUp.transform;
    view.downloadGameButton = new GameObject().AddComponent<Button>();
    view.showNextBannerAfterXSec = 30;

    var controller = new LORVARELAdNetBannerController(view);
    // Each call makes a fresh download future; mapT wraps a successful texture with the click URL
    // and passes an error through unchanged.
    controller.setAds(() => FileManagement.downloadStaticImage(cache, ad.imageUrl, log).future.mapT(
      texture => new LORVARELAdNetBannerController.Ad(texture, ad.clickUrl)
    ));
    controller.bannerShowHideFn.show();
    // The texture is assigned after show returns, so this polls for it for up to 10 seconds.
    if (!SpinWait.SpinUntil(() => view.image.texture != null, TimeSpan.FromSeconds(10))) {
      Console.WriteLine("4. The banner was not shown");
      return;
    }
    Console.WriteLine(
      $"4. Banner shown: texture {view.image.texture.width}x{view.image.texture.height}, canvas active: {canvas.activeSelf}"
    );

    Console.WriteLine("5. Clicking the download button");
    // Invoking onClick directly stands in for a user tapping the button.
    view.downloadGameButton.onClick.Invoke();

    controller.bannerShowHideFn.hide();
    Console.WriteLine($"6. Banner hidden, canvas active: {canvas.activeSelf}");
  }
}
