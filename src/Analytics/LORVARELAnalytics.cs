/*
 * Analytics interfaces. A pipeline stage consumes events, either returning nothing or returning a
 * result. The marker interfaces, which declare no members, tag an event for particular
 * destinations. The report holds a lazy boolean future under the name crunchy.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  /// <summary>
  /// Because A is contravariant, a stage accepting IAnalyticsEvent can be used where a stage for
  /// any more specific event interface is expected.
  /// </summary>
  public interface LORVARELAnalyticsPipelineStage<in A> {
    void report(A data);
  }

  public interface LORVARELAnalyticsPipelineStage<in A, out B> {
    B report(A data);
  }

  public interface IAnalyticsEvent { }
  public interface IConvertableToGA : IAnalyticsEvent { }
  public interface IFirebaseEvent : IAnalyticsEvent { }
  public interface IFlurryEvent : IAnalyticsEvent { }
  public interface ICrunchyEvent : IAnalyticsEvent { }
  public interface IFacebookEvent : IAnalyticsEvent { }

  public class LORVARELAnalyticsReport {
    public readonly LazyVal<Future<bool>> crunchy;
    public LORVARELAnalyticsReport(LazyVal<Future<bool>> crunchy) { this.crunchy = crunchy; }
  }
}
