// Replaces the maker's library (com.beltelor.LORVARELLib): extension methods on collections and events.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Smooth.Dispose;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine.Events;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class CollectionExts {
    /// <summary>Maps each distinct element once, right away.</summary>
    public static ImmutableArray<B> mapDistinct<A, B>(this IEnumerable<A> xs, Fn<A, B> f) =>
      xs.Distinct().Select(x => f(x)).ToImmutableArray();

    public static IEnumerable<A> flatten<A>(this IEnumerable<Option<A>> xs) =>
      xs.Where(o => o.isSome).Select(o => o.__unsafeGetValue);

    public static Option<V> get<K, V>(this IDictionary<K, V> dict, K key) =>
      dict.TryGetValue(key, out var v) ? v.some() : Option<V>.None;

    public static string asDebugString<A>(this IEnumerable<A> xs) => $"[{string.Join(", ", xs)}]";
  }

  public static class UnityEventExts {
    /// <summary>Runs the action on each invocation until the tracker is disposed.</summary>
    public static void subscribe(this UnityEvent evt, DisposableTracker tracker, Act<Unit> action) {
      UnityAction listener = () => action(default);
      evt.AddListener(listener);
      tracker.track(Disposable<UnityAction>.Borrow(listener, evt.RemoveListener));
    }
  }
}
