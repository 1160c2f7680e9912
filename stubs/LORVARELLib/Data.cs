// Replaces the maker's library (com.beltelor.LORVARELLib): error messages, URLs, paths and durations.
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELLib.Data {
  public struct ErrorMsg {
    public readonly string s;
    public readonly object context;
    public ErrorMsg(string s, object context = null) {
      this.s = s;
      this.context = context;
    }

    public ErrorMsg withMessage(Fn<string, string> f) => new ErrorMsg(f(s), context);
    public LogEntry toLogEntry() =>
      new LogEntry(s, ImmutableArray<Tpl<string, string>>.Empty, ImmutableArray<Tpl<string, string>>.Empty, context);
  }

  public struct Url {
    public readonly string url;
    public Url(string url) { this.url = url; }

    public static Url operator /(Url a, string segment) => new Url(a.url.TrimEnd('/') + "/" + segment);
    public static implicit operator string(Url u) => u.url;
    public override string ToString() => url;
  }

  public struct PathStr {
    public readonly string path;
    public PathStr(string path) { this.path = path; }

    public static implicit operator string(PathStr p) => p.path;
    public override string ToString() => path;
  }

  public struct Duration {
    public readonly long millis;
    public Duration(long millis) { this.millis = millis; }

    public static bool operator >(Duration a, Duration b) => a.millis > b.millis;
    public static bool operator <(Duration a, Duration b) => a.millis < b.millis;
  }

  public static class DurationExts {
    public static Duration toDuration(this TimeSpan ts) => new Duration((long) ts.TotalMilliseconds);
  }
}
