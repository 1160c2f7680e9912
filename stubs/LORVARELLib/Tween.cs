// Replaces the maker's library (com.beltelor.LORVARELLib): a scale tween played in real time.
using System;
using System.Diagnostics;
using System.Threading;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Tween.fun_tween {
  public static class Eases {
    public static readonly Fn<float, float> elasticOut = t =>
      t <= 0 ? 0 : t >= 1 ? 1 : (float) (Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
  }

  public enum TweenTime : byte { RealTime }

  public class Tweener {
    readonly Transform transform;
    readonly Vector3 from, to;
    readonly Fn<float, float> ease;
    public readonly float seconds;

    Tweener(Transform transform, Vector3 from, Vector3 to, Fn<float, float> ease, float seconds) {
      this.transform = transform;
      this.from = from;
      this.to = to;
      this.ease = ease;
      this.seconds = seconds;
    }

    public static Tweener tweenScale(Transform transform, Vector3 from, Vector3 to, Fn<float, float> ease, float seconds) =>
      new Tweener(transform, from, to, ease, seconds);

    /// <summary>Sets the scale at the given part (0 to 1) of the tween.</summary>
    public void setProgress(float part) {
      var k = ease(part);
      transform.localScale = new Vector3(
        from.x + (to.x - from.x) * k, from.y + (to.y - from.y) * k, from.z + (to.z - from.z) * k
      );
    }
  }

  public class TweenManager {
    readonly Tweener tweener;
    readonly object sync = new object();
    Timer timer;

    public TweenManager(Tweener tweener) { this.tweener = tweener; }

    public void play() {
      var clock = Stopwatch.StartNew();
      lock (sync) {
        stop();
        Timer self = null;
        self = timer = new Timer(_ => {
          var part = Math.Min(1f, (float) clock.Elapsed.TotalSeconds / tweener.seconds);
          lock (sync) {
            if (timer != self) return;
            tweener.setProgress(part);
            if (part >= 1) stop();
          }
        }, null, 0, 16);
      }
    }

    public void rewind() {
      lock (sync) {
        stop();
        tweener.setProgress(0);
      }
    }

    void stop() {
      timer?.Dispose();
      timer = null;
    }
  }

  public static class TweenManagerExts {
    public static TweenManager managed(this Tweener tweener, TweenTime time, int priority) => new TweenManager(tweener);
  }
}
