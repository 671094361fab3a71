/*
 * Plays a scripted dialogue from a list of action dictionaries. SetDialog resets the avatars, text
 * and index, and PlayDialog stores the end callback and plays the first action. Each action can
 * place an avatar with its name, slide it in or out, and fade in a localized line. The next action
 * plays when button 0 is clicked, or at once if the action carries the skip-click flag. Button 1
 * invokes the end callback.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using Twitchy.UI;
using Twitchy.Animation;

public class DialogPanel : UIPanelView {

  /// <summary>
  /// Its upper-cased name, as returned by Util.GetName, is the key looked up in an action's FLAGS.
  /// </summary>
  public enum FlagEnum { 
    Skip_Click,
  }

  public enum ActionEnum {
    Enter,
    Leave,
    None,
  }

  /// <summary>
  /// Left and Right are 0 and 1, and they index avatars directly.
  /// </summary>
  public enum AvatarPosEnum {
    Left,
    Right,
    None,
  }

  #region serilizable
  [SerializeField]
  protected Image[] avatars;
  #endregion

  #region run time property

  protected List<object> actions;
  protected int currentActionIdx;

  protected Action onDialogEnd;

  protected bool isNextActionPlayable;

  #endregion

  #region uiPanelView method

  protected override void Set() {
    internalButtonAry[0].onClick = (GameObject go) => {
      HandleClick();
    };

    valueAry[0].GetComponent<TwitchyImageColorDynamic>().CurrentStateIndex = 0;

    internalButtonAry[1].onClick = (GameObject go) => {
      if (onDialogEnd != null)
        onDialogEnd();
    };

    base.Set();
  }

  public void SetDialog(List<object> _actions) {
    actions = _actions;

    for(int i = 0; i < avatars.Length; i++)
      avatars[i].GetComponent<TwitchyCustomLinearAnimation>().CurrentStateIndex = 0;

    valueAry[0].text = string.Empty;

    currentActionIdx = 0;
  }

  public void PlayDialog(Action _callback) {
    onDialogEnd = _callback;
    PlayNextAction();
  }

  public void PlayNextAction() {
    Dictionary<string, object> flags;
    // Once past the last action, every call invokes onDialogEnd instead of playing anything.
    if (currentActionIdx >= actions.Count) {
      if (onDialogEnd != null) {
        onDialogEnd();
      }
      return;
    }

    Dictionary<string, object> action = (Dictionary<string, object>)actions[currentActionIdx];
    if (action.ContainsKey("FLAGS")) {
      flags = (Dictionary<string, object>)action["FLAGS"];
    }
    else {
      flags = new Dictionary<string, object>();
    }

    AvatarPosEnum avatarPos = AvatarPosEnum.None;
    if (action.ContainsKey("POS") && !string.IsNullOrEmpty((string)action["POS"])) {
      avatarPos = Util.ParseTo<AvatarPosEnum>((string)action["POS"]);
    }
    else {
      avatarPos = AvatarPosEnum.None;
    }

    if (avatarPos != AvatarPosEnum.None && action.ContainsKey("AVATAR_ID")) // only when action.POS is left or right
    {
      string avatarId = (string)action["AVATAR_ID"];
      if (!string.IsNullOrEmpty(avatarId)) {
        // The sprite arrives through a callback, so the avatar and its name label update only when
        // it loads. The id PLAYER shows the player's name instead of a localized one.
        ResourcesManager.GetAvatarSprite(avatarId, (Sprite sp) => {
          avatars[((int)avatarPos)].enabled = true;
          avatars[((int)avatarPos)].sprite = sp;

          if (avatarId == "PLAYER") {
            valueAry[1].text = GameDataManager.PlayerDataManager.PlayerName;
          }
          else {
            valueAry[1].text = Twitchy.Localization.TwitchyDynamicLocalizer.Get(avatarId);
          }
        });
      }
      else if (avatarPos == AvatarPosEnum.None) {
        avatars[0].enabled = false;
        avatars[1].enabled = false;
        valueAry[1].text = string.Empty;
      }
      else {
        avatars[((int)avatarPos)].enabled = false;
      }
    }

    if (action.ContainsKey("ACTION")) {
      ActionEnum actionType = ActionEnum.None;
      if (!string.IsNullOrEmpty((string)action["ACTION"])) {
        actionType = Util.ParseTo<ActionEnum>((string)action["ACTION"]);
      }

      // Enter and Leave use avatarPos as the avatars index, so they need POS Left or Right.
      if (actionType == ActionEnum.Enter) {
        avatars[((int)avatarPos)].GetComponent<TwitchyCustomLinearAnimation>().AcceptSetRequestedStateIndex(1, () => {
          ActionFinished(flags);
        });
      }
      else if (actionType == ActionEnum.Leave) {
        avatars[((int)avatarPos)].GetComponent<TwitchyCustomLinearAnimation>().AcceptSetRequestedStateIndex(0, () => {
          ActionFinished(flags);
        });
      }
    }

    if (action.ContainsKey("SPEAK")) {
      
      // The text fades to state 0, the new line is set, and then the text fades to state 1 before
      // the action counts as finished.
      valueAry[0].GetComponent<TwitchyImageColorDynamic>().AcceptSetRequestedStateIndex(0, () => {
        string localizedActionSpeak = LocalizeAndAddAvatarName((string)action["SPEAK"]);
        valueAry[0].text = localizedActionSpeak;

        valueAry[0].GetComponent<TwitchyImageColorDynamic>().AcceptSetRequestedStateIndex(1, () => {
          ActionFinished(flags);
        });
      });
      
      // The avatar whose position matches the speaker gets state 1 and the rest get state 2: with
      // POS Right, avatars[0] gets 2 and avatars[1] gets 1; with no POS, both get 2.
      AvatarPosEnum[] _avatarPoses = (AvatarPosEnum[])Enum.GetValues(typeof(AvatarPosEnum));
      for (int i = 0; i < avatars.Length; i++) {
        if (_avatarPoses[i] == avatarPos) {
          avatars[i].GetComponent<TwitchyImageColorDynamic>().RequestedStateIndex = 1;
        }
        else {
          avatars[i].GetComponent<TwitchyImageColorDynamic>().RequestedStateIndex = 2;
        }
      }
    }

    // The index advances before any chained call, so a skip-click action moves straight on to the
    // next one without waiting, recursing once for each skip action in a row.
    currentActionIdx++;

    if (flags.ContainsKey(Util.GetName(FlagEnum.Skip_Click).ToUpper())) {
      PlayNextAction();
    }
  }

  /// <summary>
  /// Skip-click actions never set isNextActionPlayable, because the next action has already
  /// started.
  /// </summary>
  protected void ActionFinished(Dictionary<string, object> _flags) {
    if (_flags.ContainsKey(Util.GetName(FlagEnum.Skip_Click).ToUpper())) {
      return;
    }
    isNextActionPlayable = true;
  }

  protected void HandleClick() {
    isNextActionPlayable = false;
    PlayNextAction();
  }

  public override void PlayViewLeaveAnimation(Action callback) {
    // Avatars not yet at state 0 are requested back there, while the text resets to state 0 at
    // once.
    for (int i = 0; i < avatars.Length; i++) {
      if (avatars[i].GetComponent<TwitchyCustomLinearAnimation>().CurrentStateIndex != 0) {
        avatars[i].GetComponent<TwitchyCustomLinearAnimation>().RequestedStateIndex = 0;
      }
    }

    valueAry[0].GetComponent<TwitchyImageColorDynamic>().CurrentStateIndex = 0;

    base.PlayViewLeaveAnimation(callback);
  }

  private string LocalizeAndAddAvatarName(string key) {
    string str = Twitchy.Localization.TwitchyDynamicLocalizer.Get(key);

    int start = 0;
    int end = 0;
    
    // Each pass takes the first '<' and the first '>' and replaces every copy of that tag, so "Hi
    // <HERO>" becomes "Hi " plus the localized HERO. The loop ends once either bracket is gone.
    while(true) {
      start = str.IndexOf('<');
      if (start == -1) break;

      end = str.IndexOf('>');
      if (end == -1) break;

      string name = str.Substring(start+1, end-start-1);
      string nameStr = string.Empty;
      if(name == "PLAYER") {
        nameStr = GameDataManager.PlayerDataManager.PlayerName;
      } else {
        nameStr = Twitchy.Localization.TwitchyDynamicLocalizer.Get(name);
      }
      str = str.Replace("<"+ name + ">", nameStr);
    }
    return str;
  }

  protected override bool HandleOnGlobalBackButtonClick(bool isPlayLeaveAnimation, Delegate.VoidDelegate _callback)
  {
    // Back is reported as handled but does nothing while the panel animates or back handling is
    // off; otherwise it acts as a click on button 1.
    if (!menuBackButtonHandle || isPlayingEnterPanelAnimation || isPlayingLeavePanelAnimation) return true;

    InternalButtonAry[1].AtClick();
    return true;
  }

  #endregion
  }
