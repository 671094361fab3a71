/*
 * Drives a loading view's percentage from 0 to 1 over one second with an ease-in-out curve, then
 * sets up the player's car model. The state finishes once setup reports back. If no car id is
 * given, the first entry of the player's car list is used. With no loading view assigned, nothing
 * runs and Finish is never called.
 */
using HutongGames.PlayMaker;

using UnityEngine;

[ActionCategory ("GameUI")]
public class LoadingPanelAction : FsmStateAction
{
  [UIHint(UIHint.Variable)]
  public FsmObject loadingViewObject;
  public FsmString selectedCarID;

  protected void LoadModelCar ()
  {
    //load car
    if (string.IsNullOrEmpty (selectedCarID.Value))
    {
      var _cars = GameDataManager.PlayerDataManager.GetCarList ();
      var _firstCarID      = string.Empty;
      //just take the first car
      foreach (var _c in _cars)
      {
        // Only the first enumerated entry is taken; with an empty car list the id stays unset.
        _firstCarID = _c.Key;
        selectedCarID.Value = _firstCarID;
        break;
      }
    }

    CarManager.SetupPlayerCar (CarRoomController.Instance.CustomModelCar, selectedCarID.Value, (carName) =>
    {
      // The car is hidden and the state finishes only inside the setup callback.
      CarRoomController.Instance.HideCar ();
      Finish ();
    });
  }

  public override void OnEnter ()
  {
    if (loadingViewObject.Value != null)
    {
      var _loadingView = (LoadingPanelView)loadingViewObject.Value;

      TweenBridge.value (_loadingView.gameObject, _loadingView.SetLoadingPercentage,
                                              0f, 1f, 1.0f)
                                                  .setEase (LeanTweenType.easeInOutQuint)
                                                  .setOnComplete (() => 
                                                    {
                                                      //setting car
                                                      LoadModelCar ();
                                                    });
    }
  }
}
