/*
 * Gathers what a waterfall for one ad type is built from. Each AdWaterfallInit pairs a network
 * with its show functions. The controller adds config, a fetch report, a log, a fallback producer
 * and timing, and only stores them. The interface declares no members.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public interface IAdWaterfallController<A> { }

  public class AdWaterfallInit<A> {
    public readonly AdNetwork network;
    public readonly A fns;

    public AdWaterfallInit(AdNetwork network, A fns) {
      this.network = network;
      this.fns = fns;
    }
  }

  public class AdWaterfallController<A> : IAdWaterfallController<A> {
    /// <summary>
    /// The sequence is stored as given, so a lazy sequence is enumerated again by each reader.
    /// </summary>
    public readonly IEnumerable<AdWaterfallInit<A>> inits;
    public readonly AdWaterfallControllerConfig config;
    public readonly AdFetchReport fetchReport;
    public readonly ILog log;
    /// <summary>
    /// The fallback returns an Option, so calling it may yield no ad at all.
    /// </summary>
    public readonly Fn<Option<A>> fallback;
    public readonly ITiming timing;

    public AdWaterfallController(
      IEnumerable<AdWaterfallInit<A>> inits, AdWaterfallControllerConfig config, AdFetchReport fetchReport,
      ILog log, Fn<Option<A>> fallback, ITiming timing
    ) {
      this.inits = inits;
      this.config = config;
      this.fetchReport = fetchReport;
      this.log = log;
      this.fallback = fallback;
      this.timing = timing;
    }
  }
}
