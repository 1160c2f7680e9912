/*
 * Describes an exchange with the in-house ad server. FetchArgs turns the ad type into form fields.
 * A Fetch delegate takes those args and a function that turns a parsed AdServerResponse into the
 * caller's own value. It returns a FetchResult whose future carries either a log entry for a
 * failure or an optional result. The response parser accepts only a JSON object whose imageUrl and
 * clickUrl are both strings.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using Newtonsoft.Json.Linq;

namespace com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net {
  public static class ServerAPI {
    /// <summary>A served in-house ad: where its image is and where a click leads.</summary>
    public class AdServerResponse {
      public readonly Url imageUrl, clickUrl;

      public AdServerResponse(Url imageUrl, Url clickUrl) {
        this.imageUrl = imageUrl;
        this.clickUrl = clickUrl;
      }

      /// <summary>
      /// A missing key gives a null token, so its ?.Type is not String and the node is rejected; so
      /// are a non-object node and a non-string value. For example,
      /// {"imageUrl":"a.png","clickUrl":5} gives None, while extra keys are ignored.
      /// </summary>
      public static readonly Config.Parser<AdServerResponse> parser = node =>
        node is JObject o && o["imageUrl"]?.Type == JTokenType.String && o["clickUrl"]?.Type == JTokenType.String
          ? new AdServerResponse(new Url((string) o["imageUrl"]), new Url((string) o["clickUrl"])).some()
          : Option<AdServerResponse>.None;
    }
  }

  /// <summary>
  /// processResponse returns an Either, so it can reject a well-formed response with a log entry
  /// instead of a value.
  /// </summary>
  public delegate FetchResult<A> Fetch<A>(
    FetchArgs args, Fn<ServerAPI.AdServerResponse, Either<LogEntry, A>> processResponse, ILog log
  );

  public class FetchResult<A> {
    /// <summary>
    /// In the example run, Left ends the run as a failed request and Right None as no ad served.
    /// </summary>
    public readonly Future<Either<LogEntry, Option<A>>> future;
    public FetchResult(Future<Either<LogEntry, Option<A>>> future) { this.future = future; }
  }

  public class FetchStaticArgs {
    public readonly Url baseUrl;
    public FetchStaticArgs(Url baseUrl) { this.baseUrl = baseUrl; }
  }

  public class FetchArgs {
    public readonly FetchStaticArgs staticArgs;
    public readonly AdType adType;

    public FetchArgs(FetchStaticArgs staticArgs, AdType adType) {
      this.staticArgs = staticArgs;
      this.adType = adType;
    }

    /// <summary>The form fields of a request.</summary>
    public IEnumerable<KeyValuePair<string, string>> toParams() =>
      new Dictionary<string, string> {["adType"] = adType.ToString()};
  }
}
