// Replaces the maker's library (com.beltelor.LORVARELLib): log entries and a console logger.
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Logger {
  public class LogEntry {
    public readonly string message;
    public readonly ImmutableArray<Tpl<string, string>> tags, extras;
    public readonly object context;

    public LogEntry(
      string message, ImmutableArray<Tpl<string, string>> tags, ImmutableArray<Tpl<string, string>> extras,
      object context = null
    ) {
      this.message = message;
      this.tags = tags;
      this.extras = extras;
      this.context = context;
    }

    public static LogEntry simple(string message) =>
      new LogEntry(message, ImmutableArray<Tpl<string, string>>.Empty, ImmutableArray<Tpl<string, string>>.Empty);

    public static LogEntry fromException(string message, Exception e) =>
      new LogEntry(message, ImmutableArray<Tpl<string, string>>.Empty, ImmutableArray.Create(F.t("exception", e.ToString())));
  }

  public interface ILog {
    bool willLog(Log.Level level);
    void log(Log.Level level, LogEntry entry);
    ILog withScope(string scope);
  }

  public static class ILogExts {
    public static bool isDebug(this ILog log) => log.willLog(Log.Level.DEBUG);
    public static bool isWarn(this ILog log) => log.willLog(Log.Level.WARN);
    public static void debug(this ILog log, string message) => log.log(Log.Level.DEBUG, LogEntry.simple(message));
    public static void warn(this ILog log, LogEntry entry) => log.log(Log.Level.WARN, entry);
    public static void error(this ILog log, LogEntry entry) => log.log(Log.Level.ERROR, entry);
    public static void error(this ILog log, string message) => log.error(LogEntry.simple(message));
  }

  public static class Log {
    public enum Level : byte { DEBUG, INFO, WARN, ERROR }

    public static ILog @default = new ConsoleLog("");
    public static ILog d => @default;

    class ConsoleLog : ILog {
      readonly string scope;
      public ConsoleLog(string scope) { this.scope = scope; }

      public bool willLog(Level level) => true;
      public ILog withScope(string s) => new ConsoleLog($"{scope}[{s}]");
      public void log(Level level, LogEntry e) => Console.WriteLine(
        $"[{level}]{scope} {e.message}" +
        string.Concat(e.tags.Concat(e.extras).Select(kv => $" {kv._1}={kv._2}"))
      );
    }
  }
}
