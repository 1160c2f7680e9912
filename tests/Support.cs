/*
 * Helpers shared by the tests. wait blocks until a Future completes and returns its value, and
 * waitFor polls a condition; both fail an assertion after ten seconds instead of hanging. serve
 * writes files into a new temporary folder and starts an AdServer on it, freshCache gives an
 * unused cache folder, and console captures what an action prints.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Logger;
using InHouseAdServer;
using Xunit;

// The tests share the default log, the console and the platform.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Support {
  /// <summary>A 1x1 PNG.</summary>
  public static readonly byte[] png = Convert.FromBase64String(
    "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="
  );

  public static A wait<A>(Future<A> future) {
    var done = new ManualResetEventSlim();
    var result = default(A);
    future.onComplete(a => {
      result = a;
      done.Set();
    });
    Assert.True(done.Wait(TimeSpan.FromSeconds(10)), "the future did not complete");
    return result;
  }

  public static void waitFor(Func<bool> condition) =>
    Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)), "timed out");

  /// <summary>An ad server stand-in serving the given files (text or bytes).</summary>
  public static AdServer serve(params (string name, object content)[] files) {
    var dir = Directory.CreateTempSubdirectory().FullName;
    foreach (var (name, content) in files)
      File.WriteAllBytes(Path.Combine(dir, name), content as byte[] ?? Encoding.UTF8.GetBytes((string) content));
    return new AdServer(dir);
  }

  public static FilesystemDataCache freshCache() =>
    FilesystemDataCache.temporary.strict.__unsafeGetValue.scoped(Guid.NewGuid().ToString()).value.__unsafeGetValue;

  public static string console(Action action) {
    var was = Console.Out;
    var output = new StringWriter();
    Console.SetOut(output);
    try {
      action();
    }
    finally {
      Console.SetOut(was);
    }
    return output.ToString();
  }
}

/// <summary>
/// willLog is true for every level, so DEBUG entries are kept too. withScope returns this, so every
/// scoped logger feeds the same queue.
/// </summary>
class RecordingLog : ILog {
  public readonly ConcurrentQueue<(Log.Level level, LogEntry entry)> entries = new ConcurrentQueue<(Log.Level, LogEntry)>();
  public bool willLog(Log.Level level) => true;
  public void log(Log.Level level, LogEntry entry) => entries.Enqueue((level, entry));
  public ILog withScope(string scope) => this;
}
