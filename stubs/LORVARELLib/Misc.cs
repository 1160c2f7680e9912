// Replaces the maker's library (com.beltelor.LORVARELLib): disposable tracking and frame timing.
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.dispose {
  public class DisposableTracker : IDisposable {
    readonly List<IDisposable> tracked = new List<IDisposable>();

    public void track(IDisposable d) => tracked.Add(d);

    public void Dispose() {
      foreach (var d in tracked) d.Dispose();
      tracked.Clear();
    }
  }
}

namespace com.beltelor.LORVARELLib.Utilities {
  public interface ITiming {
    IDisposable frameScope(string name);
  }

  /// <summary>Measures nothing: for callers that don't profile.</summary>
  public class NoOpTiming : ITiming {
    public IDisposable frameScope(string name) => F.emptyDisposable;
  }
}
