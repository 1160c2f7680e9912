// Replaces the maker's library (com.beltelor.LORVARELLib): JSON configuration read with Newtonsoft.Json.
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Functional;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.beltelor.LORVARELLib.Configuration {
  public class Config {
    /// <summary>Reads a value from a JSON node, None when the node has the wrong shape.</summary>
    public delegate Option<A> Parser<A>(JToken node);

    public struct ParseError {
      readonly string message, json;
      public ParseError(string message, string json) {
        this.message = message;
        this.json = json;
      }

      public ImmutableArray<Tpl<string, string>> getExtras() => ImmutableArray.Create(F.t("message", message), F.t("json", json));
    }

    public struct ConfigLookupError {
      public enum Kind : byte { WRONG_TYPE }

      public readonly Kind kind;
      public readonly ImmutableArray<Tpl<string, string>> extras;
      public ConfigLookupError(Kind kind, ImmutableArray<Tpl<string, string>> extras) {
        this.kind = kind;
        this.extras = extras;
      }
    }

    readonly JToken root;
    Config(JToken root) { this.root = root; }

    public static Either<ParseError, Config> parseJson(string json) {
      try {
        return new Config(JToken.Parse(json));
      }
      catch (JsonException e) {
        return new ParseError(e.Message, json);
      }
    }

    public Either<ConfigLookupError, A> eitherAs<A>(Parser<A> parser) {
      foreach (var a in parser(root)) return a;
      return new ConfigLookupError(ConfigLookupError.Kind.WRONG_TYPE, ImmutableArray.Create(F.t("json", root.ToString())));
    }
  }
}
