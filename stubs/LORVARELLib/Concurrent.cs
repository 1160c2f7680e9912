// Replaces the maker's library (com.beltelor.LORVARELLib): futures, delays and futures of web requests.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Smooth.Dispose;
using com.beltelor.LORVARELLib.Concurrent.unity_web_request;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.Networking;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// <summary>A value that arrives once, possibly on another thread.</summary>
  public sealed class Future<A> {
    public static readonly Future<A> unfulfilled = new Future<A>();

    readonly object sync = new object();
    List<Act<A>> listeners = new List<Act<A>>();
    A result;

    internal Future() { }

    internal void complete(A a) {
      List<Act<A>> toCall;
      lock (sync) {
        if (listeners == null) return;
        result = a;
        toCall = listeners;
        listeners = null;
      }
      foreach (var l in toCall) l(a);
    }

    public void onComplete(Act<A> f) {
      lock (sync) {
        if (listeners != null) {
          listeners.Add(f);
          return;
        }
      }
      f(result);
    }

    public Future<B> map<B>(Fn<A, B> f) {
      var p = new Future<B>();
      onComplete(a => p.complete(f(a)));
      return p;
    }

    public Future<C> zip<B, C>(Future<B> other, Fn<A, B, C> f) {
      var p = new Future<C>();
      onComplete(a => other.onComplete(b => p.complete(f(a, b))));
      return p;
    }
  }

  public static class Future {
    public static Future<A> successful<A>(A a) {
      var f = new Future<A>();
      f.complete(a);
      return f;
    }
  }

  public static class FutureEitherExts {
    public static Future<Either<A, C>> mapT<A, B, C>(this Future<Either<A, B>> f, Fn<B, C> mapper) =>
      f.map(e => e.mapRight(mapper));

    public static Future<Either<A, C>> flatMapT<A, B, C>(this Future<Either<A, B>> f, Fn<B, Either<A, C>> mapper) =>
      f.map(e => e.isLeft ? e.__unsafeGetLeft : mapper(e.__unsafeGetRight));

    public static void onComplete<A, B>(this Future<Either<A, B>> f, Act<A> onError, Act<B> onSuccess) =>
      f.onComplete(e => {
        if (e.isLeft) onError(e.__unsafeGetLeft);
        else onSuccess(e.__unsafeGetRight);
      });
  }

  public static class ASync {
    /// <summary>Runs the action after the delay on a pool thread, unless the result is disposed first.</summary>
    public static IDisposable WithDelay(float seconds, Action action) {
      var cts = new CancellationTokenSource();
      Task.Delay(TimeSpan.FromSeconds(seconds), cts.Token).ContinueWith(
        _ => action(), cts.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default
      );
      return Disposable<CancellationTokenSource>.Borrow(cts, c => c.Cancel());
    }

    /// <summary>As a coroutine on the object, the action doesn't run once the object is inactive.</summary>
    public static IDisposable WithDelayFixedUpdate(GameObject go, float seconds, Action action) =>
      WithDelay(seconds, () => {
        // Unlike a Unity coroutine, which stops when its object is deactivated, this stub waits on
        // a pool thread and checks activeSelf only when the delay ends, so an object switched off
        // and on again in between still runs the action.
        if (go.activeSelf) action();
      });
  }

  public static class UnityWebRequestExts {
    public static Future<Either<ErrorMsg, A>> toFutureSimple<A>(
      this UnityWebRequest req, AcceptedResponseCodes codes, Fn<UnityWebRequest, A> onSuccess
    ) {
      var p = new Future<Either<ErrorMsg, A>>();
      req.send().ContinueWith(_ => p.complete(
        codes.contains(req.responseCode)
          ? onSuccess(req)
          : (Either<ErrorMsg, A>) new ErrorMsg($"Request to {req.url} failed with status {req.responseCode}: {req.error}")
      ));
      return p;
    }

    public static Future<Either<ErrorMsg, byte[]>> downloadToRamSimpleError(
      this UnityWebRequest req, AcceptedResponseCodes codes
    ) => req.toFutureSimple(codes, r => r.downloadHandler.data);
  }
}

namespace com.beltelor.LORVARELLib.Concurrent.unity_web_request {
  public struct AcceptedResponseCodes {
    public static readonly AcceptedResponseCodes _20X = new AcceptedResponseCodes(200, 299);

    readonly long from, to;
    AcceptedResponseCodes(long from, long to) {
      this.from = from;
      this.to = to;
    }

    public bool contains(long code) => code >= from && code <= to;
  }
}
