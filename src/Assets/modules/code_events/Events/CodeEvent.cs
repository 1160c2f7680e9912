using System;

namespace Assets.modules.code_events.Events {
  /// <summary>An event that game code subscribes to and triggers invoke.</summary>
  public class CodeEvent {
    public static readonly CodeEvent[] empty = new CodeEvent[0];

    public event Action invoked;
    public void invoke() => invoked?.Invoke();
  }

  public static class CodeEventExts {
    public static void invoke(this CodeEvent[] events) {
      foreach (var e in events) e.invoke();
    }
  }
}
