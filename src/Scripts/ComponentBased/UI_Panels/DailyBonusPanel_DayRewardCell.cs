/*
 * Holds serialized references to one day's reward thumbnail, day text and clear banner, with no
 * behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyBonusPanel_DayRewardCell : MonoBehaviour {

  #region serializable

  [SerializeField]
  protected Image rewardThumbnail;

  [SerializeField]
  protected Text dayValue;

  [SerializeField]
  protected GameObject clearBanner;

  #endregion
}
