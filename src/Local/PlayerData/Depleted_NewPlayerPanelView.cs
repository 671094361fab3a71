/*
 * Runs a four-step new-player wizard: enter a name, pick an avatar, pick a car pack on a rotating
 * 3D carousel, then confirm. mode records the current step. Each Show*UI method sets up one step
 * and stores an exit routine in onClickNext and onClickBack. OnClickNext and OnClickBack run that
 * exit, clear both routines, animate the main controller back to state 0, then open the next or
 * previous step according to mode. On the car step, drags turn the carousel freely, and releasing
 * snaps it to a pack index through the SelectCarRotation coroutine. After onPlayerConfirm fires,
 * the getters return the chosen name and indexes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Animation;
using Twitchy.Math;
using UnityEngine;
using UnityEngine.UI;

public class Depleted_NewPlayerPanelView : UIPanelView
{
	public enum NewPlayerMode
	{
		Name,
		Avatar,
		CarPack,
		Confirm
	}

	public Action onPlayerConfirm;

	public UITextBox titleBox;

	public UITextBox dataBox;

	public UIDialogBox dialogBox;

	public Button btn_next;

	public Button btn_back;

	public Image[] imgs_char;

	public GameObject go_charContent;

	public Sprite[] sps_charEnable;

	public Sprite[] sps_charDisable;

	public string[] strs_avatarNameKey;

	public string[] strs_avatarDescKey;

	public string[] strs_carNameKey;

	public string[] strs_carDescKey;

	public GameObject prf_carBoxs;

	public GameObject prf_carBoxSelect;

	public UIAnalogControl ac_carPackSelectPanel;

	public float RotationTimePerCar => rotationTimePerCar;

	public AnimationCurve SelectCarRotateAnimCurve => selectCarRotateAnimCurve;

	/// <summary>
	/// Set while the carousel enter animation, a snap rotation or a tween is playing; OnDragCarPack
	/// ignores input while it is set.
	/// </summary>
	public bool rotating;

	/// <summary>
	/// Only its length (the number of packs for index wrapping) and its angles for the
	/// SelectNextCar/SelectPrevCar/SelectCurrentCar tweens are used.
	/// </summary>
	public float[] targetRotateValue;

	public NewPlayerMode mode;

	[SerializeField]
	protected float rotationTimePerCar;

	[SerializeField]
	protected AnimationCurve selectCarRotateAnimCurve;

	protected DragAnalyser dragAnalyser;

	/// <summary>
	/// Exit routines for the current step; they receive the continuation that performs the step
	/// change.
	/// </summary>
	protected Delegate.ActionDelegate onClickBack;

	protected Delegate.ActionDelegate onClickNext;

	[SerializeField]
	protected TwitchyAnimationController animationController;

	[SerializeField]
	protected GameObject characterSelectTBPanel;

	[SerializeField]
	protected ListScrollerCollections.ListScroller characterListScroller;

	protected List<ListScrollerCollections.ListScroller_ButtonData> buttonsData;

	private ObjectWithCamersPoint obj_selectedCarPack;

	private int selectedCarPackIdx;

	private int selectedCharIdx;

	public ObjectWithCamersPoint obj_carBoxs;

	private Camera main3dCam;

	/// <summary>
	/// Replaced before the wizard leaves the name step, because the dialog only advances on a
	/// non-empty name without spaces.
	/// </summary>
	private string playerName = "Input Your Name";

	private static Delegate.VoidDelegate ape;

	/// <summary>
	/// The scroller gets an empty button list and reports focus changes to SelectCharactor, which
	/// keeps selectedCharIdx current.
	/// </summary>
	protected override void Set()
	{
		buttonsData = new List<ListScrollerCollections.ListScroller_ButtonData>();
		characterListScroller.Can = MainUIController.Instance.FrontUICanvas;
		characterListScroller.onButtonFocused = SelectCharactor;
		characterListScroller.AcceptCreateButtons(buttonsData, true, 0, true);
	}

	/// <summary>
	/// OnDisable removes the same four listeners, so disabling and re-enabling the panel does not
	/// subscribe them twice.
	/// </summary>
	protected override void OnEnable()
	{
		ac_carPackSelectPanel.AddMoveListener(OnDragCarPack);
		ac_carPackSelectPanel.AddMoveEndListener(OnEndDragCarPack);
		btn_next.onClick.AddListener(OnClickNext);
		btn_back.onClick.AddListener(OnClickBack);
	}

	protected override void OnDisable()
	{
		ac_carPackSelectPanel.RemoveMoveListener(OnDragCarPack);
		ac_carPackSelectPanel.RemoveMoveEndListener(OnEndDragCarPack);
		btn_next.onClick.RemoveListener(OnClickNext);
		btn_back.onClick.RemoveListener(OnClickBack);
	}

	/// <summary>
	/// The carousel and the selected-car objects are created here, before ShowInputNameUI, which
	/// deactivates them.
	/// </summary>
	private void Start()
	{
		main3dCam = Camera.main;
		obj_carBoxs = UnityEngine.Object.Instantiate(prf_carBoxs).GetComponent<ObjectWithCamersPoint>();
		obj_selectedCarPack = UnityEngine.Object.Instantiate(prf_carBoxSelect).GetComponent<ObjectWithCamersPoint>();
		ReportSet();
		SelectCharactor(0);
		ShowInputNameUI();
	}

	private void OnDestroy()
	{
		if (obj_carBoxs != null)
		{
			UnityEngine.Object.Destroy(obj_carBoxs.gameObject);
		}
		if (obj_selectedCarPack != null)
		{
			UnityEngine.Object.Destroy(obj_selectedCarPack.gameObject);
		}
	}

	/// <summary>
	/// Unlike OnClickBack, this plays no click sound, because it is also called from the name
	/// dialog.
	/// </summary>
	private void OnClickNext()
	{
		if (onClickNext != null)
		{
			// The step's exit routine starts its own reverse animations and then calls this
			// continuation at once. The main transition therefore runs alongside them.
			onClickNext(delegate
			{
				// Clearing both routines keeps one step's exit from running again after the next
				// step has installed its own.
				onClickNext = null;
				onClickBack = null;
				animationController.AcceptSetRequestedStateIndex(0, delegate
				{
					switch (mode)
					{
					case NewPlayerMode.Name:
						ShowSelectCharacterUI();
						break;
					case NewPlayerMode.Avatar:
						ShowSelectCarPackUI();
						break;
					case NewPlayerMode.CarPack:
						ShowConfirmUI();
						break;
					case NewPlayerMode.Confirm:
						MainUIController.Instance.BackgroundController.SetAvatarVisible(false);
						if (onPlayerConfirm != null)
						{
							onPlayerConfirm();
						}
						break;
					}
				});
			});
			return;
		}
		// The name step installs no exit routine, so it advances directly.
		animationController.AcceptSetRequestedStateIndex(0, delegate
		{
			switch (mode)
			{
			case NewPlayerMode.Name:
				ShowSelectCharacterUI();
				break;
			case NewPlayerMode.Avatar:
				ShowSelectCarPackUI();
				break;
			case NewPlayerMode.CarPack:
				ShowConfirmUI();
				break;
			case NewPlayerMode.Confirm:
				MainUIController.Instance.BackgroundController.SetAvatarVisible(false);
				if (onPlayerConfirm != null)
				{
					onPlayerConfirm();
				}
				break;
			}
		});
	}

	private void OnClickBack()
	{
		AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
		// From the name step, the switch below has no case, so the exit routine still runs but the
		// step does not change.
		if (onClickBack != null)
		{
			onClickBack(delegate
			{
				onClickNext = null;
				onClickBack = null;
				animationController.AcceptSetRequestedStateIndex(0, delegate
				{
					switch (mode)
					{
					case NewPlayerMode.Avatar:
						ShowInputNameUI();
						break;
					case NewPlayerMode.CarPack:
						ShowSelectCharacterUI();
						break;
					case NewPlayerMode.Confirm:
						ShowSelectCarPackUI();
						break;
					}
				});
			});
			return;
		}
		animationController.AcceptSetRequestedStateIndex(0, delegate
		{
			switch (mode)
			{
			case NewPlayerMode.Avatar:
				ShowInputNameUI();
				break;
			case NewPlayerMode.CarPack:
				ShowSelectCharacterUI();
				break;
			case NewPlayerMode.Confirm:
				ShowSelectCarPackUI();
				break;
			}
		});
	}

	public void ShowInputNameUI()
	{
		mode = NewPlayerMode.Name;
		characterSelectTBPanel.SetActive(value: false);
		characterListScroller.gameObject.SetActive(value: false);
		btn_next.gameObject.SetActive(value: false);
		btn_back.gameObject.SetActive(value: false);
		ac_carPackSelectPanel.gameObject.SetActive(value: false);
		obj_carBoxs.gameObject.SetActive(value: false);
		obj_selectedCarPack.gameObject.SetActive(value: false);
		titleBox.Hide();
		dataBox.Hide();
		// Empty input and input with a space each show a notice and keep the dialog open; only a
		// valid name moves on.
		dialogBox.ShowInputMsg("CREATE YOUR NAME", null, 0, delegate
		{
			if (string.IsNullOrEmpty(dialogBox.InputText))
			{
				Notice("Name cannot be empty!");
			}
			else if (CheckPlayerName(dialogBox.InputText))
			{
				playerName = dialogBox.InputText;
				dialogBox.HideDialog(delegate
				{
					// Set to 0, the same state OnClickNext then requests, before advancing.
					// onClickNext is null here, so OnClickNext takes its direct branch to
					// ShowSelectCharacterUI.
					animationController.CurrentStateIndex = 0;
					OnClickNext();
				});
			}
			else
			{
				Notice("Invalid character!");
			}
		});
	}

	public void ShowSelectCharacterUI()
	{
		mode = NewPlayerMode.Avatar;
		characterSelectTBPanel.SetActive(value: true);
		characterListScroller.gameObject.SetActive(value: true);
		btn_next.gameObject.SetActive(value: true);
		btn_back.gameObject.SetActive(value: true);
		ac_carPackSelectPanel.gameObject.SetActive(value: false);
		obj_carBoxs.gameObject.SetActive(value: false);
		obj_selectedCarPack.gameObject.SetActive(value: false);
		titleBox.ShowText("CHOOSE YOUR AVATAR", string.Empty);
		animationController.LayeredAnimations[0, 3] = null;
		animationController.RequestedStateIndex = 1;
		TwitchyCustomLinearAnimation listScrollerAnim = characterListScroller.GetComponent<TwitchyCustomLinearAnimation>();
		listScrollerAnim.CurrentStateIndex = 0;
		listScrollerAnim.AcceptSetRequestedStateIndex(1, delegate
		{
		});
		TwitchyAnimationController buttonsAnimController = characterSelectTBPanel.GetComponent<TwitchyAnimationController>();
		buttonsAnimController.CurrentStateIndex = 0;
		buttonsAnimController.RequestedStateIndex = 1;
		// Next and Back share this exit: it slides the list scroller and button panel back to
		// state 0, and the panel is hidden once the scroller animation finishes.
		onClickNext = delegate(Action _callback)
		{
			listScrollerAnim.CurrentStateIndex = 1;
			listScrollerAnim.AcceptSetRequestedStateIndex(0, delegate
			{
				characterSelectTBPanel.SetActive(value: false);
			});
			buttonsAnimController.CurrentStateIndex = 1;
			buttonsAnimController.RequestedStateIndex = 0;
			_callback();
		};
		onClickBack = onClickNext;
		dataBox.ShowText(strs_avatarNameKey[selectedCharIdx], strs_avatarDescKey[selectedCharIdx]);
	}

	public void ShowSelectCarPackUI()
	{
		mode = NewPlayerMode.CarPack;
		// Rebuilds the confirm-screen car from the current index before the carousel appears.
		SelectCarPack(selectedCarPackIdx);
		characterSelectTBPanel.SetActive(value: false);
		characterListScroller.gameObject.SetActive(value: false);
		btn_next.gameObject.SetActive(value: true);
		btn_back.gameObject.SetActive(value: true);
		ac_carPackSelectPanel.gameObject.SetActive(value: true);
		// The camera moves to the carousel's first camera point; ShowConfirmUI moves it to the
		// selected car's point.
		main3dCam.transform.position = obj_carBoxs.cameraPoint[0].position;
		main3dCam.transform.eulerAngles = obj_carBoxs.cameraPoint[0].eulerAngles;
		obj_carBoxs.gameObject.SetActive(value: true);
		obj_selectedCarPack.gameObject.SetActive(value: false);
		MainUIController.Instance.BackgroundController.SetAvatarVisible(false);
		titleBox.ShowText("SELECT YOUR CAR", string.Empty);
		animationController.CurrentStateIndex = 0;
		animationController.RequestedStateIndex = 1;
		dataBox.ShowText(strs_carNameKey[selectedCarPackIdx], strs_carDescKey[selectedCarPackIdx]);
		TwitchyAnimationController carsAnimController = obj_carBoxs.targetObject.GetComponent<TwitchyAnimationController>();
		// Drags stay blocked until the carousel enter animation completes.
		rotating = true;
		carsAnimController.CurrentStateIndex = 0;
		carsAnimController.AcceptSetRequestedStateIndex(1, delegate
		{
			rotating = false;
		});
		TwitchyAnimationController buttonsAnimController = ac_carPackSelectPanel.GetComponent<TwitchyAnimationController>();
		buttonsAnimController.CurrentStateIndex = 0;
		buttonsAnimController.RequestedStateIndex = 1;
		// Reverses the carousel's first layered animation and the arrow panel, then continues with
		// the step change.
		onClickNext = delegate(Action _callback)
		{
			carsAnimController.LayeredAnimations[0, 0].CurrentStateIndex = 1;
			carsAnimController.LayeredAnimations[0, 0].AcceptSetRequestedStateIndex(0, delegate
			{
			});
			buttonsAnimController.CurrentStateIndex = 1;
			buttonsAnimController.RequestedStateIndex = 0;
			_callback();
		};
		onClickBack = onClickNext;
	}

	public void ShowConfirmUI()
	{
		mode = NewPlayerMode.Confirm;
		SelectCarPack(selectedCarPackIdx);
		characterSelectTBPanel.SetActive(value: false);
		characterListScroller.gameObject.SetActive(value: false);
		btn_next.gameObject.SetActive(value: true);
		btn_back.gameObject.SetActive(value: true);
		ac_carPackSelectPanel.gameObject.SetActive(value: false);
		obj_carBoxs.gameObject.SetActive(value: false);
		main3dCam.transform.position = obj_selectedCarPack.cameraPoint[0].position;
		main3dCam.transform.eulerAngles = obj_selectedCarPack.cameraPoint[0].eulerAngles;
		obj_selectedCarPack.gameObject.SetActive(value: true);
		MainUIController.Instance.BackgroundController.SetAvatar(selectedCharIdx, true);
		MainUIController.Instance.BackgroundController.AvatarEnterAnim.CurrentStateIndex = 0;
		MainUIController.Instance.BackgroundController.AvatarEnterAnim.RequestedStateIndex = 1;
		TwitchyCustomLinearAnimation carAnim = obj_selectedCarPack.targetObject.GetComponent<TwitchyCustomLinearAnimation>();
		// The position is saved before the car animation plays, so the exit routine can put the
		// car back after the avatar leaves.
		Vector3 memorizedPos = obj_selectedCarPack.targetObject.transform.position;
		carAnim.CurrentStateIndex = 0;
		carAnim.RequestedStateIndex = 1;
		titleBox.ShowText(string.Empty, string.Empty);
		animationController.CurrentStateIndex = 0;
		animationController.RequestedStateIndex = 1;
		dataBox.ShowText(playerName, strs_carNameKey[selectedCarPackIdx]);
		onClickNext = delegate(Action _callback)
		{
			carAnim.CurrentStateIndex = 1;
			carAnim.RequestedStateIndex = 0;
			MainUIController.Instance.BackgroundController.AvatarEnterAnim.CurrentStateIndex = 1;
			MainUIController.Instance.BackgroundController.AvatarEnterAnim.AcceptSetRequestedStateIndex(0, delegate
			{
				obj_selectedCarPack.gameObject.SetActive(value: false);
				// Restoring the position makes a later visit to this step start the car animation
				// from the same place.
				obj_selectedCarPack.targetObject.transform.position = memorizedPos;
			});
			_callback();
		};
		onClickBack = onClickNext;
	}

	/// <summary>
	/// Only the index changes; dataBox keeps its text until ShowSelectCharacterUI runs again.
	/// </summary>
	public void SelectCharactor(int idx)
	{
		if (selectedCharIdx != idx)
		{
			selectedCharIdx = idx;
		}
	}

	public void Notice(string msg)
	{
	}

	/// <summary>
	/// Any space rejects the name; every other string, including one of symbols only, is accepted
	/// here.
	/// </summary>
	public bool CheckPlayerName(string pName)
	{
		if (pName.Contains(" "))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Eases the carousel from its current yaw to the selected pack, which faces idx × 120 degrees,
	/// taking time in proportion to the angle still to turn.
	/// </summary>
	protected IEnumerator SelectCarRotation()
	{
		Quaternion startQuaternion = obj_carBoxs.targetObject.transform.rotation;
		Quaternion targetQuaternion = obj_carBoxs.targetObject.transform.rotation;
		targetQuaternion.eulerAngles = new Vector3(0f, selectedCarPackIdx * 120, 0f);
		float distanceDegree;
		if (selectedCarPackIdx != 0)
		{
			distanceDegree = Mathf.Abs(startQuaternion.eulerAngles.y - (float)(selectedCarPackIdx * 120));
		}
		else
		{
			// For index 0 the distance is measured to 0 or 360, whichever is closer: yaw 300 gives
			// 60 degrees and yaw 30 gives 30.
			distanceDegree = ((!(startQuaternion.eulerAngles.y >= 180f)) ? startQuaternion.eulerAngles.y : (360f - startQuaternion.eulerAngles.y));
		}
		// Example: index 2 (240 degrees) from yaw 200 is 40 degrees, so the turn lasts one third
		// of RotationTimePerCar. A zero distance skips the loop and snaps at once.
		float phaseTime = distanceDegree / 120f * RotationTimePerCar;
		float timePassed = 0f;
		while (timePassed < phaseTime)
		{
			float completionRatio = timePassed / phaseTime;
			float lerpRatio = SelectCarRotateAnimCurve.Evaluate(completionRatio);
			// SelectCarRotateAnimCurve maps elapsed time (0..1) to the blend between the start and
			// target rotations, which sets the easing.
			obj_carBoxs.targetObject.transform.rotation = Quaternion.Lerp(startQuaternion, targetQuaternion, lerpRatio);
			yield return null;
			timePassed += Time.deltaTime;
		}
		// The final assignment lands exactly on the target, whatever the last frame's ratio was,
		// and then releases the drag lock.
		obj_carBoxs.targetObject.transform.rotation = targetQuaternion;
		rotating = false;
	}

	private void OnDragCarPack(Vector2 delta)
	{
		if (!rotating)
		{
			if (dragAnalyser == null)
			{
				dragAnalyser = new DragAnalyser(delta);
			}
			else
			{
				dragAnalyser.AddFrameDelta(delta);
			}
			// A drag across half the screen width turns the carousel 120 degrees, one pack. On a
			// 1920-pixel camera, moving 96 pixels right turns it -12 degrees.
			float num = (0f - delta.x) / (float)(MainUIController.Instance.FrontUICanvas.worldCamera.pixelWidth / 2) * 120f;
			obj_carBoxs.targetObject.transform.Rotate(Vector3.up, num);
		}
	}

	private void OnEndDragCarPack(Vector2 delta)
	{
		// A release with no recorded drag movement leaves the selection and rotation unchanged.
		if (dragAnalyser == null)
		{
			return;
		}
		rotating = true;
		bool flag = true;
		// The direction comes from the total before the release frame's delta is added.
		if (dragAnalyser.TotalDelta.x >= 0f)
		{
			flag = true;
		}
		else
		{
			flag = false;
		}
		dragAnalyser.AddFrameDelta(delta);
		float num = Mathf.Abs(dragAnalyser.TotalDelta.x);
		num += (float)(MainUIController.Instance.FrontUICanvas.worldCamera.pixelWidth / 4);
		// Rounds the drag to the nearest half-width step. On a 1920-pixel camera, 500 pixels gives
		// floor(980/960) = 1 step, while 400 gives 0 and the carousel springs back to the same
		// pack.
		int num2 = Mathf.FloorToInt(num / (float)(MainUIController.Instance.FrontUICanvas.worldCamera.pixelWidth / 2));
		// A rightward drag moves the index back by the step count, a leftward one moves it
		// forward, and MathGeneral.IndexLoop works over targetRotateValue.Length packs.
		if (flag)
		{
			selectedCarPackIdx = MathGeneral.IndexLoop(targetRotateValue.Length, selectedCarPackIdx, -num2);
		}
		else
		{
			selectedCarPackIdx = MathGeneral.IndexLoop(targetRotateValue.Length, selectedCarPackIdx, num2);
		}
		// Clearing the analyser makes the next drag start a new total.
		dragAnalyser = null;
		StartCoroutine(SelectCarRotation());
		dataBox.ShowText(strs_carNameKey[selectedCarPackIdx], strs_carDescKey[selectedCarPackIdx]);
	}

	/// <summary>
	/// Wraps past the last pack to 0 and tweens to that pack's angle in targetRotateValue; only the
	/// tween's completion clears rotating.
	/// </summary>
	public void SelectNextCar()
	{
		selectedCarPackIdx++;
		if (selectedCarPackIdx >= targetRotateValue.Length)
		{
			selectedCarPackIdx = 0;
		}
		TweenBridge.rotate(obj_carBoxs.targetObject, new Vector3(0f, targetRotateValue[selectedCarPackIdx]), RotationTimePerCar).setOnComplete(delegate
		{
			rotating = false;
		});
	}

	/// <summary>
	/// Wraps below 0 to the last pack and tweens to that pack's angle in targetRotateValue.
	/// </summary>
	public void SelectPrevCar()
	{
		selectedCarPackIdx--;
		if (selectedCarPackIdx < 0)
		{
			selectedCarPackIdx = targetRotateValue.Length - 1;
		}
		TweenBridge.rotate(obj_carBoxs.targetObject, new Vector3(0f, targetRotateValue[selectedCarPackIdx]), RotationTimePerCar).setOnComplete(delegate
		{
			rotating = false;
		});
	}

	public void SelectCurrentCar()
	{
		TweenBridge.rotate(obj_carBoxs.targetObject, new Vector3(0f, targetRotateValue[selectedCarPackIdx]), RotationTimePerCar).setOnComplete(delegate
		{
			rotating = false;
		});
	}

	/// <summary>
	/// Swaps the confirm-screen car for a copy of the carousel child for idx: index 0 looks up
	/// "Car01" and index 11 looks up "Car12".
	/// </summary>
	public void SelectCarPack(int idx)
	{
		selectedCarPackIdx = idx;
		Transform transform = obj_carBoxs.targetObject.transform.Find("Car" + (idx + 1).ToString("00"));
		Transform transform2 = obj_selectedCarPack.targetObject.transform;
		// The clone replaces the old target, which is destroyed, and becomes targetObject under
		// the selected-pack object.
		Transform transform3 = UnityEngine.Object.Instantiate(transform);
		General.TransformCopy(transform2, transform3);
		UnityEngine.Object.Destroy(obj_selectedCarPack.targetObject);
		obj_selectedCarPack.targetObject = transform3.gameObject;
		transform3.SetParent(obj_selectedCarPack.transform);
	}

	/// <summary>
	/// The getters give the wizard's results once onPlayerConfirm has fired.
	/// </summary>
	public string GetPlayerNameValue()
	{
		return playerName;
	}

	public int GetSelectedCharIdx()
	{
		return selectedCharIdx;
	}

	public int GetSelectedCarPackIdx()
	{
		return selectedCarPackIdx;
	}
}
