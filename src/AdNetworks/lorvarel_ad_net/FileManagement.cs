/*
 * Fetches ad images and videos for an ad network, keeps them in filesystem caches keyed by a hash
 * of their URL, and deletes cached files that have not been accessed for a given time. One cache
 * per ad kind is created lazily under a "tlpadnet" scope, with persistent storage tried first and
 * temporary storage second. A static image is read from its cache blob or downloaded, then decoded
 * into a texture; its bytes are stored only when decoding succeeds, and without a cache it is
 * downloaded to RAM only. A video download starts the video and its follow-up image before either
 * is awaited, then combines both results into one future.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Smooth.Dispose;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.Networking;
using unity_web_request = com.beltelor.LORVARELLib.Concurrent.unity_web_request;

namespace com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net {
    public static class FileManagement {
        /// <summary>
        /// Wraps the pending texture future; equality and hashing delegate entirely to the future.
        /// </summary>
        public struct DownloadStaticImageResult : IEquatable<DownloadStaticImageResult> {
            public readonly Future<Either<ErrorMsg, Disposable<Texture2D>>> future;
            public DownloadStaticImageResult(Future<Either<ErrorMsg, Disposable<Texture2D>>> future) { this.future = future; }

            public override string ToString() => $"DownloadStaticImageResult(future: {future})";
            public override int GetHashCode() => future.GetHashCode();
            public bool Equals(DownloadStaticImageResult other) => future.Equals(other.future);
            public override bool Equals(object obj) =>
                obj is DownloadStaticImageResult && Equals((DownloadStaticImageResult) obj);
            public static bool operator ==(DownloadStaticImageResult left, DownloadStaticImageResult right) => left.Equals(right);
            public static bool operator !=(DownloadStaticImageResult left, DownloadStaticImageResult right) => !left.Equals(right);
        }

        public struct VideoResult : IEquatable<VideoResult> {
            public readonly PathStr video;
            public readonly Disposable<Texture2D> followUpImage;
            public VideoResult(PathStr video, Disposable<Texture2D> followUpImage) {
                this.video = video;
                this.followUpImage = followUpImage;
            }

            public override string ToString() =>
                $"VideoResult(video: {(string) video}, followUpImage: {followUpImage})";
            public override int GetHashCode() {
                unchecked {
                    // Combines the path hash with the texture hash, using 0 for the texture part
                    // when it is null.
                    return (video.GetHashCode() * 397) ^ (followUpImage == null ? 0 : followUpImage.GetHashCode());
                }
            }
            public bool Equals(VideoResult other) =>
                video.Equals(other.video) && followUpImage.Equals(other.followUpImage);
            public override bool Equals(object obj) =>
                obj is VideoResult && Equals((VideoResult) obj);
            public static bool operator ==(VideoResult left, VideoResult right) => left.Equals(right);
            public static bool operator !=(VideoResult left, VideoResult right) => !left.Equals(right);
        }
        
        public struct DownloadVideoResult : IEquatable<DownloadVideoResult> {
            public readonly Future<Either<ErrorMsg, VideoResult>> result;
            public DownloadVideoResult(Future<Either<ErrorMsg, VideoResult>> result) { this.result = result; }

            public override string ToString() => $"DownloadVideoResult(result: {result})";
            public override int GetHashCode() => result.GetHashCode();
            public bool Equals(DownloadVideoResult other) => result.Equals(other.result);
            public override bool Equals(object obj) =>
                obj is DownloadVideoResult && Equals((DownloadVideoResult) obj);
            public static bool operator ==(DownloadVideoResult left, DownloadVideoResult right) => left.Equals(right);
            public static bool operator !=(DownloadVideoResult left, DownloadVideoResult right) => !left.Equals(right);
        }
        
        /// <summary>
        /// Passed to the tracking callback in downloadVideo as each of the two downloads completes.
        /// </summary>
        public enum DownloadedAsset : byte {
            Video, FollowUpImage
        }

        /// <summary>
        /// Built on first access; holds None when neither the persistent nor the temporary cache
        /// yields the scoped cache.
        /// </summary>
        public static readonly LazyVal<Option<FilesystemDataCache>>
            bannersCache = F.lazy(
                () => defaultCache("banners")
            );
        
        public static readonly LazyVal<Option<FilesystemDataCache>>
            interstitialsCache = F.lazy(
                () => defaultCache("interstitials")
            );
            
        public static readonly LazyVal<Option<FilesystemDataCache>>
            rewardedCache = F.lazy(
                () => defaultCache("rewarded")
            );

        // Helpers

        internal static Option<FilesystemDataCache> scopedCache(
            Option<FilesystemDataCache> current, string scope
        ) =>
            current
                .flatMap(_ => _.scoped("tlpadnet").value)
                .flatMap(_ => _.scoped(scope).value);

        /// <summary>
        /// The || keeps the persistent result when it is Some and otherwise tries the temporary
        /// one; scopedCache nests the "tlpadnet" scope and then the given scope under the root
        /// cache.
        /// </summary>
        internal static Option<FilesystemDataCache> defaultCache(string scope) =>
            scopedCache(FilesystemDataCache.persistent.strict, scope)
            || scopedCache(FilesystemDataCache.temporary.strict, scope);

        /// <summary>
        /// Deletes each cached file whose last access is older than allowedAge, so with an
        /// allowedAge of 7 days a file last accessed 8 days ago is removed and one accessed 6 days
        /// ago stays.
        /// </summary>
        public static void cleanupCache(FilesystemDataCache cache, Duration allowedAge) {
            cache.files.voidFold(
                files => {
                    // For some reason, unity doesn't update timestamps on newly created files.
                    // It does for older ones, but not when they are just created.
                    var now = DateTime.Now;
                    foreach (var file in files) {
                        // Errors are caught per file, so one unreadable or locked file is logged
                        // and the loop moves on to the rest.
                        try {
                            var lastAccessTime = File.GetLastAccessTime(file);
                            var age = (now - lastAccessTime).toDuration();
                            if (age > allowedAge) File.Delete(file);
                        }
                        catch (Exception e) {
                            if (Log.d.isWarn())
                                Log.d.warn(LogEntry.fromException($"Can't process from {file}", e));
                        }
                    }
                },
                err => {
                    // Runs when the file listing itself fails; nothing is deleted in that case.
                    if (Log.d.isWarn())
                        Log.d.warn(LogEntry.fromException($"Can't list files from {cache.root}", err));
                }
            );
        }

        /// <summary>
        /// The same URL string always hashes to the same key, so repeated requests for one URL
        /// reuse one blob.
        /// </summary>
        static CryptoHash hashFor(Url url) {
            return CryptoHash.calculate(url.url);
        }
        
        static void storeBytesToBlob(FileCachedBlob blob, Url url, byte[] bytes) {
            // A failed write is only logged; callers still get the downloaded data, and the next
            // request finds nothing cached and downloads again.
            foreach (var ex in blob.store(bytes).exception) {
                if (Log.d.isWarn())
                    Log.d.warn(LogEntry.fromException($"Can't store {url} to disk", ex));
            }
        }
        
        /// <summary>
        /// Yields a file path rather than bytes, for assets consumed from disk.
        /// </summary>
        static Future<Either<ErrorMsg, PathStr>> checkFromCacheOrDownload(
            FileCachedBlob blob, Url url, ILog log
        ) {
            // A blob already marked cached succeeds at once without reading or checking its
            // contents.
            if (blob.cached) {
                if (log.isDebug())
                    log.debug($"{nameof(FileManagement)}: '{url}' contents exist at {blob.path}");
                return Future.successful<Either<ErrorMsg, PathStr>>(blob.path);
            }
            else {
                if (log.isDebug())
                    log.debug($"{nameof(FileManagement)}: downloading '{url}' to {blob.path}");
                // Only 2xx responses count as success; other codes surface as an ErrorMsg in the
                // future.
                return UnityWebRequest.Get(url).downloadToRamSimpleError(
                    unity_web_request.AcceptedResponseCodes._20X
                ).mapT(bytes => {
                    storeBytesToBlob(blob, url, bytes);
                    return blob.path;
                });
            }
        }

        /// <summary>
        /// Runs the converter f on the bytes whether they come from disk or from the network.
        /// </summary>
        static Future<Either<ErrorMsg, A>> readFromCacheOrDownload<A>(
            FileCachedBlob blob, Url url, ILog log, Fn<byte[], Either<ErrorMsg, A>> f
        ) {
            // A failed read and an empty result both fall through to the download branch.
            return blob.read()
             .flatMap(_ => _.toOption)
             .fold(
                  () => {
                      if (log.isDebug()) log.debug($"{nameof(FileManagement)}: downloading '{url}' to {blob.path}");
                      return UnityWebRequest.Get(url).downloadToRamSimpleError(
                          // For images we usually get either 200 or 206 (partial contents) because
                          // we either don't have a full image.
                          unity_web_request.AcceptedResponseCodes._20X
                      ).flatMapT(bytes => {
                          var result = f(bytes);
                          // Bytes are written only when f accepts them, so data that fails
                          // conversion is not cached.
                          if (result.isRight) storeBytesToBlob(blob, url, bytes);
                          return result;
                      });
                  },
                  bytes => {
                      if (log.isDebug()) log.debug($"{nameof(FileManagement)}: retrieved '{url}' data from {blob.path}");
                      // Cached bytes that f rejects are returned as that error without a fresh
                      // download.
                      return Future.successful(f(bytes));
                  }
              );
        }

        /// <summary>
        /// Used when no cache exists; nothing is written to disk.
        /// </summary>
        static Future<Either<ErrorMsg, byte[]>> downloadToRAM(Url url, ILog log) {
            if (log.isDebug()) log.debug($"{nameof(FileManagement)}: downloading '{url}' to RAM");
            return UnityWebRequest.Get(url).downloadToRamSimpleError(
                // For images we usually get either 200 or 206 (partial contents) because
                // we either don't have a full image.
                unity_web_request.AcceptedResponseCodes._20X
            );
        }

        static Either<ErrorMsg, Disposable<Texture2D>> toTexture(string name, byte[] bytes) {
            // The 1x1 size is a placeholder that LoadImage replaces with the decoded image size.
            var tex = new Texture2D(1, 1);
            // Passing true marks the texture non-readable, so Unity releases its CPU-side pixel
            // copy after upload.
            if (tex.LoadImage(bytes, true)) {
                // Object.Destroy is the disposer, so the receiver of the result decides when the
                // texture is destroyed.
                return Disposable<Texture2D>.Borrow(tex, UnityEngine.Object.Destroy);
            }
            else {
                // Destroys the unused texture before returning the error, so nothing is left
                // allocated when decoding fails.
                UnityEngine.Object.Destroy(tex);
                return new ErrorMsg($"Can't create texture '{name}' from bytes");
            }
        }

        // API
        
        public static DownloadStaticImageResult downloadStaticImage(
            Option<FilesystemDataCache> maybeCache, Url url, ILog log
        ) {
            // The value is read unchecked only inside this isSome branch.
            if (maybeCache.isSome) {
                var cache = maybeCache.__unsafeGetValue;
                var blob = cache.fileBlobFor(hashFor(url).asString());
                return new DownloadStaticImageResult(
                    readFromCacheOrDownload(
                        blob, url, log, 
                        data => toTexture(url, data)
                    )
                );
            }
            else {
                return new DownloadStaticImageResult(
                    downloadToRAM(url, log).flatMapT(
                        bytes => toTexture(url, bytes)
                    )
                );
            }
        }

        public static DownloadVideoResult downloadVideo(
            FilesystemDataCache cache, Url videoUrl, Url followUpImageUrl,
            Act<DownloadedAsset> track, ILog log
        ) {
            // The video name keeps the URL's extension, so a URL ending in ".mp4" maps to the hash
            // followed by ".mp4", while the image blob is the bare hash.
            var videoBlob = cache.fileBlobFor(
                hashFor(videoUrl).asString() + Path.GetExtension(videoUrl.url)
            );
            var imageBlob = cache.fileBlobFor(hashFor(followUpImageUrl).asString());

            var downloadedVideo = checkFromCacheOrDownload(videoBlob, videoUrl, log);
            // Fires on completion regardless of outcome, success or failure.
            downloadedVideo.onComplete(@out => track(DownloadedAsset.Video));
            
            var downloadedFollowUp = readFromCacheOrDownload(
                imageBlob, followUpImageUrl, log,
                data => toTexture(followUpImageUrl, data)
            );
            // Reports the image completion separately, so the callback runs once for each of the
            // two assets.
            downloadedFollowUp.onComplete(@out => track(DownloadedAsset.FollowUpImage));

            // Waits for both futures: an image error wins even if the video succeeded; with a good
            // image and a failed video the result is the video error; only when both succeed is a
            // VideoResult returned.
            var futVideo = downloadedVideo.zip(downloadedFollowUp, (videoE, followUpE) => 
                // if we have found video, return follow-up result
                // if we haven't, return error
                followUpE.fold(
                    error => (Either<ErrorMsg, VideoResult>) error,
                    followUp => videoE.fold(
                        // if video has failed. we can discard follow-up texture
                        error => {
                            // Destroys the texture here because the error result gives the caller
                            // no way to reach it.
                            followUp.Dispose();
                            return (Either<ErrorMsg, VideoResult>) error
                           .withMessage(s => $"Follow up image downloaded, but video failed with {s}");
                        },
                        videoPath => new VideoResult(videoPath, followUp)
                    )
                )
            );
            // On success, the caller owns the texture in followUpImage and must dispose it.
            return new DownloadVideoResult(futVideo);
        }
    }
}
