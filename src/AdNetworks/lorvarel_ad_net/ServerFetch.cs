/*
 * Sends ad requests as form POSTs and turns the reply into either a parsed ad server result or a
 * log entry. unityWebRequestPost builds a form from the parameters, posts it with UnityWebRequest,
 * accepts the response codes listed in AcceptedResponseCodes._20X, and passes the reply to the
 * caller's callback wrapped in Response. fetch accepts any Post implementation and returns a Fetch
 * that posts to baseUrl/"ad", checks a marker header, parses the body as JSON and then as
 * AdServerResponse, and hands it to processResponse. Request failures are turned into log entries
 * and merged with the callback's own Either.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Concurrent.unity_web_request;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.Networking;
using static com.beltelor.LORVARELLib.Functional.F;
using static com.beltelor.LORVARELLib.Functional.Option;

namespace com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net {
  public static class ServerFetch {
    public delegate Future<Either<ErrorMsg, A>> Post<A>(
      Url url, IEnumerable<KeyValuePair<string, string>> parameters, Fn<Response, A> onSuccess
    );

    /// <summary>
    /// Holds functions instead of values, so a header or the body is only read from the underlying
    /// request when one of them is called.
    /// </summary>
    public struct Response : IEquatable<Response> {
      public readonly Fn<string, Option<string>> getHeader;
      public readonly Fn<Option<string>> getData;

      public Response(Fn<string, Option<string>> getHeader, Fn<Option<string>> getData) {
        this.getHeader = getHeader;
        this.getData = getData;
      }

      public override string ToString() => $"Response(getHeader: {getHeader}, getData: {getData})";

      public override int GetHashCode() {
        var hash = 0;
        // A null delegate contributes 0, so a default Response hashes to 0.
        hash = hash * 397 ^ (getHeader == null ? 0 : getHeader.GetHashCode());
        hash = hash * 397 ^ (getData == null ? 0 : getData.GetHashCode());
        return hash;
      }

      public bool Equals(Response other) =>
        getHeader.Equals(other.getHeader) && getData.Equals(other.getData);

      public override bool Equals(object obj) {
        if (obj == null) return false;
        return obj is Response && Equals((Response) obj);
      }

      public static bool operator ==(Response left, Response right) => left.Equals(right);
      public static bool operator !=(Response left, Response right) => !left.Equals(right);
    }

    public static Future<Either<ErrorMsg, A>> unityWebRequestPost<A>(
      Url url, IEnumerable<KeyValuePair<string, string>> parameters, Fn<Response, A> onSuccess
    ) {
      var form = new WWWForm();
      // Every pair is added in turn, so a key that appears twice is sent twice.
      foreach (var kvp in parameters) form.AddField(kvp.Key, kvp.Value);

      return UnityWebRequest.Post(url, form).toFutureSimple(AcceptedResponseCodes._20X, response =>
        onSuccess(new Response(
          header => response.GetResponseHeader(header).opt(), () => response.downloadHandler.text.opt()
        ))
      );
    }

    /// <summary>
    /// The final map converts a request-level ErrorMsg into a LogEntry and flattens it with the
    /// callback's Either, leaving one Either&lt;LogEntry, Option&lt;A&gt;&gt;.
    /// </summary>
    public static Fetch<A> fetch<A>(Post<Either<LogEntry, Option<A>>> post
    ) =>
    (args, processResponse, log) => 
      new FetchResult<A>(post(
          args.staticArgs.baseUrl / "ad", args.toParams(),
          response => {
            // The header must be present and equal to "yes"; otherwise the result is None (no ad),
            // not an error.
            if (!response.getHeader("X-LORVAREL-AdNet").exists("yes")) {
              if (log.isDebug()) log.debug("LORVARELAdNet response received not from lorvarel ad network!");
              return Option<A>.None;
            }
            
            var rawDataOpt = response.getData();
            // An absent body is an error, while the literal body "null" below is treated as no ad.
            if (rawDataOpt.isNone) return LogEntry.simple("Response from server was empty.");
            var result = rawDataOpt.__unsafeGetValue;
            if (result == "null") return Option<A>.None;
            
            var configE = Config.parseJson(result);
            if (configE.isLeft)
              return new LogEntry(
                "Can't parse server response as JSON", ImmutableArray<Tpl<string, string>>.Empty,
                configE.__unsafeGetLeft.getExtras()
              );
            var config = configE.__unsafeGetRight;
            // The second parsing stage reads the JSON config as AdServerResponse; its error kind
            // and extras go into the log entry.
            var protoE = config.eitherAs<ServerAPI.AdServerResponse>(ServerAPI.AdServerResponse.parser);
            if (protoE.isLeft) {
              var error = protoE.__unsafeGetLeft;
              return new LogEntry(
                $"Can't read json as lorvarel ad net server response: {error.kind}", ImmutableArray<Tpl<string, string>>.Empty, 
                error.extras
              );
            }
            else {
              var proto = protoE.__unsafeGetRight;
              // The Right value is wrapped in Some so every outcome shares the Option<A> shape.
              return processResponse(proto).mapRight(some);
            }
        }
      )
      .map(reqEither => reqEither.mapLeft(err => err.toLogEntry()).flatten()));
  }
}
