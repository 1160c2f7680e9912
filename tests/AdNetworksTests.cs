/*
 * Checks the ad network code against real files and a local HTTP server: mapping Amazon sizes to
 * Java values, OGury handlers called by name, cache folders and their cleanup, image and video
 * downloads, and how a server fetch turns replies into an ad, no ad or an error. Tests that need
 * HTTP start an AdServer through serve and dispose it with using. Each future is read through
 * wait, which fails the test after ten seconds. A RecordingLog gathers whatever the code under
 * test logs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using Xunit;
using static Support;

public class AdNetworksTests {
  /// <summary>
  /// xUnit builds a new class instance for each test, so each test starts with an empty log.
  /// </summary>
  readonly RecordingLog log = new RecordingLog();

  [Fact]
  public void amazonSizesMapToTheJavaValueOfTheirName() {
    // Every defined size must give a Java value whose text is its enum name, and a value cast from
    // 99 must throw.
    foreach (AmazonAdSize size in Enum.GetValues(typeof(AmazonAdSize)))
      Assert.Equal(size.ToString(), size.toJava().ToString());
    Assert.Throws<ArgumentOutOfRangeException>(() => ((AmazonAdSize) 99).toJava());
  }

  [Fact]
  public void oguryHandlersCalledByNameRaiseTheirEvents() {
    var bridge = new OGuryIAdHandlerBridge();
    var raised = new List<string>();
    bridge.adError += code => raised.Add($"error {code}");
    bridge.adLoaded += () => raised.Add("loaded");
    bridge.adExpired += () => raised.Add("expired");
    // Invoke looks up a method by name and argument count and throws if none matches. So
    // onAdClosed must exist with no parameters, even though it adds nothing to raised.
    bridge.Invoke("onAdError", new object[] {7});
    bridge.Invoke("onAdLoaded", new object[0]);
    bridge.Invoke("onAdClosed", new object[0]);
    bridge.onAdExpired();
    Assert.Equal(new[] {"error 7", "loaded", "expired"}, raised);
  }

  [Fact]
  public void cachesLieUnderTlpadnetAndCleanupDeletesOldFiles() {
    // Each cache is a lazy optional value that is forced and unwrapped, and its root must be
    // persistentDataPath/tlpadnet/<scope>.
    foreach (var (cache, scope) in new[] {
      (FileManagement.bannersCache, "banners"), (FileManagement.interstitialsCache, "interstitials"),
      (FileManagement.rewardedCache, "rewarded")
    })
      Assert.Equal(Path.Combine(Application.persistentDataPath, "tlpadnet", scope), cache.strict.__unsafeGetValue.root);

    var fresh = freshCache();
    var oldFile = Path.Combine(fresh.root, "old");
    var newFile = Path.Combine(fresh.root, "new");
    File.WriteAllText(oldFile, "");
    File.WriteAllText(newFile, "");
    // The old file was last read three days ago, past the two-day limit, so it must go. The new
    // file was read just now, so it must stay.
    File.SetLastAccessTime(oldFile, DateTime.Now.AddDays(-3));
    FileManagement.cleanupCache(fresh, TimeSpan.FromDays(2).toDuration());
    Assert.False(File.Exists(oldFile));
    Assert.True(File.Exists(newFile));
  }

  [Fact]
  public void staticImageIsDownloadedOnceIntoTheCache() {
    using var server = serve(("i.png", png), ("bad.png", "not an image"));
    var cache = freshCache().some();
    var url = new Url(server.baseUrl + "/i.png");
    // Both calls must yield the 1x1 image, but only one request may reach the server, so the
    // second call must read from the cache.
    foreach (var _ in new[] {1, 2})
      Assert.Equal(1, wait(FileManagement.downloadStaticImage(cache, url, log).future).__unsafeGetRight.value.width);
    Assert.Equal(1, server.requests);

    // Without a cache, the same URL must go to the server again, which raises the count to 2.
    Assert.True(wait(FileManagement.downloadStaticImage(Option<FilesystemDataCache>.None, url, log).future).isRight);
    Assert.Equal(2, server.requests);

    var bad = wait(FileManagement.downloadStaticImage(cache, new Url(server.baseUrl + "/bad.png"), log).future);
    Assert.StartsWith("Can't create texture", bad.__unsafeGetLeft.s);
    // The cache folder must still hold only the good image's file, so an undecodable download must
    // leave nothing in it.
    Assert.Single(Directory.GetFiles(cache.__unsafeGetValue.root));
  }

  [Fact]
  public void videoAndFollowUpImageArriveTogether() {
    using var server = serve(("clip.mp4", "video"), ("end.png", png));
    var cache = freshCache();
    // A concurrent queue lets the asset callback add from any thread.
    var tracked = new ConcurrentQueue<FileManagement.DownloadedAsset>();
    var result = wait(FileManagement.downloadVideo(
      cache, new Url(server.baseUrl + "/clip.mp4"), new Url(server.baseUrl + "/end.png"), tracked.Enqueue, log
    ).result).__unsafeGetRight;
    Assert.EndsWith(".mp4", result.video);
    Assert.Equal("video", File.ReadAllText(result.video));
    Assert.Equal(1, result.followUpImage.value.width);
    // The two downloads can finish in either order, so they are sorted before the comparison. Both
    // the video and the follow-up image must be reported.
    Assert.Equal(new[] {FileManagement.DownloadedAsset.Video, FileManagement.DownloadedAsset.FollowUpImage}, tracked.OrderBy(a => a));

    // The video is not served here but the image is, so the error must say that only the image
    // arrived.
    var failed = wait(FileManagement.downloadVideo(
      cache, new Url(server.baseUrl + "/missing.mp4"), new Url(server.baseUrl + "/end.png"), _ => { }, log
    ).result);
    Assert.StartsWith("Follow up image downloaded, but video failed with", failed.__unsafeGetLeft.s);
  }

  static FetchArgs bannerArgs(string baseUrl) => new FetchArgs(new FetchStaticArgs(new Url(baseUrl)), AdType.Banner);
  /// <summary>
  /// Picks the click URL out of a parsed server response; a Left carries the log entry for a bad
  /// value.
  /// </summary>
  static Either<LogEntry, string> clickUrl(ServerAPI.AdServerResponse ad) => ad.clickUrl.url;

  [Fact]
  public void fetchReadsTheServedAd() {
    using var server = serve(("ad.json", "{\"imageUrl\": \"{base}/i.png\", \"clickUrl\": \"https://example.com/c\"}"));
    var fetch = ServerFetch.fetch<string>(ServerFetch.unityWebRequestPost);
    // The served JSON must give back the click URL as Right(Some). A base URL that doesn't exist
    // must give a Left whose message mentions the 404.
    var ad = wait(fetch(bannerArgs(server.baseUrl), clickUrl, log).future);
    Assert.Equal("https://example.com/c", ad.__unsafeGetRight.__unsafeGetValue);
    Assert.Contains("404", wait(fetch(bannerArgs(server.baseUrl + "/missing"), clickUrl, log).future).__unsafeGetLeft.message);
  }

  [Fact]
  public void fetchTellsNoAdFromBadReplies() {
    // The fake request function records the parameters it is sent and answers at once through
    // onSuccess. It serves the marker as the X-LORVAREL-AdNet header and the body as given, so
    // each reply case can be tried without a server.
    Either<LogEntry, Option<string>> reply(string marker, string body) {
      var sent = new List<KeyValuePair<string, string>>();
      var result = wait(ServerFetch.fetch<string>((url, parameters, onSuccess) => {
        sent.AddRange(parameters);
        return Future.successful<Either<ErrorMsg, Either<LogEntry, Option<string>>>>(onSuccess(
          new ServerFetch.Response(h => h == "X-LORVAREL-AdNet" ? marker.opt() : Option<string>.None, () => body.opt())
        ));
      })(bannerArgs("http://127.0.0.1"), clickUrl, log).future);
      Assert.Contains(new KeyValuePair<string, string>("adType", "Banner"), sent);
      return result;
    }

    // With no ad-net header the reply counts as no ad, even with a valid JSON body. A JSON null
    // body is also no ad. A missing body, broken JSON and a wrong field type each give a Left with
    // their own message.
    Assert.True(reply(null, "{}").__unsafeGetRight.isNone);
    Assert.True(reply("yes", "null").__unsafeGetRight.isNone);
    Assert.Equal("Response from server was empty.", reply("yes", null).__unsafeGetLeft.message);
    Assert.Equal("Can't parse server response as JSON", reply("yes", "{").__unsafeGetLeft.message);
    Assert.StartsWith("Can't read json as lorvarel ad net server response", reply("yes", "{\"clickUrl\": 1}").__unsafeGetLeft.message);
  }
}
