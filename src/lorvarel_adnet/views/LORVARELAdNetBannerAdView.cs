/*
 * Unity component that only holds the banner's parts for its controller: the raw image, the
 * download button, the canvas and the showNextBannerAfterXSec value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.beltelor.LORVARELGame.lorvarel_adnet.views {
  public class LORVARELAdNetBannerAdView : MonoBehaviour {
    public RawImage image;
    public Button downloadGameButton;
    public Canvas canvas;
    public float showNextBannerAfterXSec;
  }
}
