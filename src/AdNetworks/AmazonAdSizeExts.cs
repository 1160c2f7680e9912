/*
 * Converts the game's AmazonAdSize setting into the matching AmazonAdNet.AdSizeJava value through
 * an extension method, pairing each listed size with the member of the same name.
 */
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public static class AmazonAdSizeExts {
    public static AmazonAdNet.AdSizeJava toJava(this AmazonAdSize adSize) {
      switch(adSize) {
        case AmazonAdSize.SIZE_320x50         : return AmazonAdNet.AdSizeJava.SIZE_320x50;
        case AmazonAdSize.SIZE_300x250        : return AmazonAdNet.AdSizeJava.SIZE_300x250;
        case AmazonAdSize.SIZE_600x90         : return AmazonAdNet.AdSizeJava.SIZE_600x90;
        case AmazonAdSize.SIZE_728x90         : return AmazonAdNet.AdSizeJava.SIZE_728x90;
        case AmazonAdSize.SIZE_1024x50        : return AmazonAdNet.AdSizeJava.SIZE_1024x50;
        case AmazonAdSize.SIZE_AUTO           : return AmazonAdNet.AdSizeJava.SIZE_AUTO;
        case AmazonAdSize.SIZE_AUTO_NO_SCALE  : return AmazonAdNet.AdSizeJava.SIZE_AUTO_NO_SCALE;
        // A value without a case here, such as an integer cast to AmazonAdSize, goes to F.matchErr
        // with the type name and the value's text instead of a fallback size.
        default: return F.matchErr<AmazonAdNet.AdSizeJava>(
          "AmazonAdSize", adSize.ToString()
        );
      }
    }
  }
}
