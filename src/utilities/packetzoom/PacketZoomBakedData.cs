/*
 * Holds an app id and API key as a value that cannot change after construction, in the order Init
 * takes them.
 */
namespace com.beltelor.LORVARELGame.utilities.packetzoom {
  public struct PacketZoomBakedData {
    public readonly string appId;
    public readonly string apiKey;

    public PacketZoomBakedData(string appId, string apiKey) {
      this.appId = appId;
      this.apiKey = apiKey;
    }
  }
} 
