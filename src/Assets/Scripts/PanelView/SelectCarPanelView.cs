/*
 * Runs a horizontally scrolling car-selection panel. It keeps one data cell per owned car in a
 * TwitchyScroller, a row of page dots, one shadow per car on the background canvas, and prev/next
 * arrows in step with a CarSelectList that moves the 3D cars. SetData supplies the car list, and
 * AcceptSetCarDataCells, AcceptSetNumberDots and AcceptSetCarShadows build the UI. SetAnimations
 * and the leave animations index both cells and shadows. Arrow clicks and drags move the scroller:
 * AtCarScrolling turns internal buttons off, and once focus settles AtCarFocused turns them back
 * on, updates dots and arrows, and raises onTargetCar. The onItemMove hook installed in Set turns
 * cell movement into car-list camera movement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using ObjHandler=Twitchy.ObjHandler.ObjHandler;
using TwitchyUI = Twitchy.UI.TwitchyImageColorDynamic;
using GDM = GameDataManager;
using PDM = PartsDataManager;
using TwitchyGOEnablerChanger = Twitchy.UI.TwitchyGOEnableChanger;

public class SelectCarPanelView : UIPanelView
{
    /// <summary>
    /// Prefab instantiated once per saved car in AcceptSetCarDataCells.
    /// </summary>
    [SerializeField]
    protected SelectCarPanel_CarDataDisplay pfb_carDataCell;
    [SerializeField]
    protected TwitchyUI pfb_numberDot;
    [SerializeField]
    protected GameObject pfb_carShadow;
    /// <summary>
    /// Row of LayeredAnimations that holds the focused car's animation in column 0 and its shadow's
    /// animation in column 1; carDataCellAnimLayerLvl is the row whose column 2 holds the focused
    /// cell.
    /// </summary>
    [SerializeField]
    protected int carAnimLayerLvl = 0;
    [SerializeField]
    protected int carDataCellAnimLayerLvl = 1;


    protected Dictionary<string, Dictionary<string,string>> carsDatas;

    [SerializeField]
    protected TwitchyScroller carDataCellContainer;
    [SerializeField]
    protected GameObject numberDotsContainer;
    protected List<SelectCarPanel_CarDataDisplay> carDataCell;

    /// <summary>
    /// Extra factor applied to drag distance after it is converted from pixels to world units in
    /// OnDragCarList.
    /// </summary>
    protected float dragMultiplier = 2f;

    public Action<int> onSelectCar;
    public Action<int> onTargetCar;

    public Text txt_name;
    public Text txt_lv;
    public Text txt_rpm;
    public Text txt_wt;
    public Text txt_torq;
    public Text txt_mah;
    public AbilityGraph ag_CarAbility;
    public Button btn_next;
    public Button btn_prev;
    public GameObject[] go_carDragPanelAry;
    /// <summary>
    /// One dot per car, with dot i standing for car i; state 1 marks the selected dot and state 0
    /// the others.
    /// </summary>
    protected List<TwitchyUI> numberDots;
    public CarSelectList carList;

    /// <summary>
    /// Proxies the scroller's focus index, so setting it moves the scroller's focus.
    /// </summary>
    public int CurrentSelectedCarIndex {
        get { 
            return carDataCellContainer.CurrentFocusButtonIndex;
        }
        set { 
            carDataCellContainer.CurrentFocusButtonIndex = value;
        }
    }

    /// <summary>
    /// The dot at the scroller's requested (target) index is asked to move to state 1, while every
    /// other dot is set straight to state 0.
    /// </summary>
    protected void ReportNumberDotSelected()
    {
        for (int i = 0; i < numberDots.Count; i++) {
            if (i == carDataCellContainer.RequestedFocusButtonIndex) {
                numberDots [i].RequestedStateIndex = 1;
            } else {
                numberDots [i].CurrentStateIndex = 0;
            }
        }
    }

    /// <summary>
    /// At an end, the arrow's colour changer is first asked to go to state 0, and only in its
    /// completion callback is the GameObject enabler switched to 0. Otherwise the enabler is
    /// switched to 1 first and then the colour state 1 is requested. With three cars and focus on
    /// index 2, next is greyed and prev is normal; with one car, both are greyed.
    /// </summary>
    protected void ReportNoMoreNextCar()
    {
        //If current index is 0(which is the first index)
        //   Report no more prev to btn_prev
        // else 
        //   Report normal button to btn_prev

        if (carDataCellContainer.CurrentFocusButtonIndex == 0) {
            btn_prev.GetComponent<TwitchyUI>().AcceptSetRequestedStateIndex(0, () => {
                btn_prev.GetComponent<TwitchyGOEnablerChanger>().CurrentStateIndex = 0;
            });
        } else {
            btn_prev.GetComponent<TwitchyGOEnablerChanger>().CurrentStateIndex = 1;
            btn_prev.GetComponent<TwitchyUI>().RequestedStateIndex = 1;
        }

        //If current index is the final index,
        //   Report no more next to btn_next
        // else 
        //   Report normal button to btn_next
        if (carDataCellContainer.CurrentFocusButtonIndex == carDataCellContainer.Items.Count - 1) {
            btn_next.GetComponent<TwitchyUI>().AcceptSetRequestedStateIndex(0, () => {
                btn_next.GetComponent<TwitchyGOEnablerChanger>().CurrentStateIndex = 0;
            });
        } else {
            btn_next.GetComponent<TwitchyGOEnablerChanger>().CurrentStateIndex = 1;
            btn_next.GetComponent<TwitchyUI>().RequestedStateIndex = 1;
        }
    }

    /// <summary>
    /// Tells the car list first, then asks the scroller for the next index. At the last index it
    /// re-requests the current index with the same AtCarFocused callback instead of skipping the
    /// request. AtCarScrolling then turns the buttons off until focus completes.
    /// </summary>
    public void SelectNextCar()
    {
        carList.SelectNextCar();
        //Before move
        //=> Call scroll to index
        if (carDataCellContainer.RequestedFocusButtonIndex + 1 < carDataCellContainer.Items.Count) {
            carDataCellContainer.SetRequestedFocusButtonIndex(carDataCellContainer.RequestedFocusButtonIndex + 1, () => {
                AtCarFocused();  
            });
        } else {
            carDataCellContainer.SetRequestedFocusButtonIndex(carDataCellContainer.RequestedFocusButtonIndex, () => {
                AtCarFocused();  
            });
        }
        AtCarScrolling();
    }

    /// <summary>
    /// Mirror of SelectNextCar for the previous car, bounded at index 0.
    /// </summary>
    public void SelectPreviousCar()
    {
        carList.SelectPrevCar();
        //Before move
        //=> Call scroll to index
        if (carDataCellContainer.RequestedFocusButtonIndex - 1 >= 0) {
            carDataCellContainer.SetRequestedFocusButtonIndex(carDataCellContainer.RequestedFocusButtonIndex - 1, () => {
                AtCarFocused();
            });
        } else {
            carDataCellContainer.SetRequestedFocusButtonIndex(carDataCellContainer.RequestedFocusButtonIndex, () => {
                AtCarFocused();  
            });
        }
        AtCarScrolling();
    }

    /// <summary>
    /// Buttons whose first changer already requests state 0 are skipped, so repeated drag events do
    /// not keep re-requesting the same fade.
    /// </summary>
    protected void AtCarScrolling()
    {
        //Disable btns
        //Fixe alpha off
        for (int i = 0; i < internalButtonAry.Length; i++) {
            if (internalButtonAry [i].TwitchyChangerAry [0].RequestedStateIndex == 0) {
                continue;
            }
            internalButtonAry [i].Btn.enabled = false;
            internalButtonAry [i].TwitchyChangerAry [0].RequestedStateIndex = 0;
        }
    }

    /// <summary>
    /// Syncs the car list to the focused index before re-enabling buttons, updates dots and arrows,
    /// and raises onTargetCar last with that same index.
    /// </summary>
    protected void AtCarFocused()
    {
        carList.SelectCar(carDataCellContainer.CurrentFocusButtonIndex);
        //Buttons on
        for (int i = 0; i < internalButtonAry.Length; i++) {
            internalButtonAry [i].Btn.enabled = true;
            internalButtonAry [i].TwitchyChangerAry [0].RequestedStateIndex = 1;
        }
        ReportNumberDotSelected();
        ReportNoMoreNextCar();
        if (onTargetCar != null) {
            onTargetCar(carDataCellContainer.CurrentFocusButtonIndex);
        }
    }

    //dragging flag
    bool dragging = false;
    //total drag 
    float totalDrag = 0;

    /// <summary>
    /// totalDrag adds up raw pixels for tap detection, while the move uses world units.
    /// orthographicSize*2/pixelHeight is world units per screen pixel: size 5 and 1000 px give
    /// 0.01, so a 20 px drag with dragMultiplier 2 moves the cells by 0.4.
    /// </summary>
    void OnDragCarList(Vector2 delta)
    {
        if (dragging) {
            return;
        }
        totalDrag += delta.x;
        var multiplier = MainUIController.Instance.FrontUICanvas.worldCamera.orthographicSize *2.0f/MainUIController.Instance.FrontUICanvas.worldCamera.pixelHeight;
        var deltaval = delta.x*multiplier*dragMultiplier;
        carDataCellContainer.AcceptMoveInLocalSpace(new Vector3(deltaval, 0, 0));
        AtCarScrolling();
    }

    /// <summary>
    /// A drag totalling under 10 px either way counts as a tap: it resets the counter and raises
    /// onSelectCar with the car list's selected index, without re-snapping. Longer drags snap to
    /// the nearest cell and run AtCarFocused when focus completes.
    /// </summary>
    void OnEndDragCarList(Vector2 delta)
    {
        if (Mathf.Abs(totalDrag) < 10) {
            totalDrag = 0;
            if (onSelectCar != null) {
                onSelectCar(carList.SelectedCarIdx);
            }

            return;
        }

        carDataCellContainer.SetRequestedFocusButtonIndex(carDataCellContainer.GetClosestItemIdx(), () => {
            AtCarFocused();  
        });
        totalDrag = 0;
    }


    public float dragValueToNext = 50;

    /// <summary>
    /// Subscribed to carList.onListMoveEnd in SetData; forwards the car list's final index to
    /// onTargetCar.
    /// </summary>
    void HandleOnListMoveEnd(int selected)
    {
        if (onTargetCar != null) {
            onTargetCar(selected);
        }
    }

    /// <summary>
    /// Cancels running tweens, selects the car, and greys an arrow only when the start car is at
    /// that end. Dots are set directly through CurrentStateIndex rather than requested.
    /// </summary>
    public virtual void SelectStartCar(int value)
    {
        TweenBridge.cancelAll(false);        
        carList.SelectCar(value);
        if (carList.SelectedCarIdx == 0) {
            btn_prev.GetComponent<TwitchyUI>().AcceptSetRequestedStateIndex(0, () => {
                btn_prev.GetComponent<TwitchyGOEnablerChanger>().CurrentStateIndex = 0;
            });
        }
        if (carList.SelectedCarIdx == carList.Length - 1) {
            btn_next.GetComponent<TwitchyUI>().AcceptSetRequestedStateIndex(0, () => {
                btn_next.GetComponent<TwitchyGOEnablerChanger>().CurrentStateIndex = 0;
            });
        }

        for (int i = 0; i < numberDots.Count; i++) {
            if (i == value) {
                numberDots [i].CurrentStateIndex = 1;
            } else {
                numberDots [i].CurrentStateIndex = 0;
            }
        }
    }

    #region implemented abstract members of UIPanelView

    /// <summary>
    /// Puts the first changer of every internal button into state 1, and installs the
    /// scroll-to-camera hook before base.Set runs.
    /// </summary>
    protected override void Set()
    {
        for (int i = 0; i < internalButtonAry.Length; i++) {
            internalButtonAry [i].TwitchyChangerAry [0].CurrentStateIndex = 1;
        }

        carDataCellContainer.onItemMove = (Vector3 _vector)=>{
            //If the count of racecar is only 1,
            //=> do not move axis
            if (carList.Cars.Count <= 1) {
                return;
            }

			// The fraction of one cell spacing moved, with its sign flipped, is scaled to camera
			// spacing. A spacing of 400 and a move of -200 give a = 0.5, so the camera moves half
			// of DistanceBetweenCamPoints.
			float a = -_vector.x/carDataCellContainer.AverageDistanceBetweenItems.x;
			var out_result= a*carList.DistanceBetweenCamPoints;
            carList.FreeMove(out_result);
        };
        base.Set();
    }

    #endregion


    /// <summary>
    /// Points the car list's camera target at the main camera and listens for the end of each
    /// car-list move.
    /// </summary>
    public void SetData(CarSelectList _carList, Dictionary<string, Dictionary<string,string>> _carsDatas)
    {
        carsDatas = _carsDatas;
        carList = _carList;
        carList.targetCamObject = Camera.main.gameObject;
        carList.onListMoveEnd += HandleOnListMoveEnd;
    }

	#region implemented abstract members of UIPanelView

    /// <summary>
    /// Drag handlers are hooked on every drag panel, and OnDisable removes them. Arrow listeners
    /// are cleared before being added, so re-enabling does not stack click handlers.
    /// </summary>
    protected override void OnEnable ()
    {
        base.OnEnable ();
        for (int i = 0; i < go_carDragPanelAry.Length; i++) {
            DragDropEventListener lst = DragDropEventListener.Get (go_carDragPanelAry [i]);
            lst.onDrag += OnDragCarList;
            lst.onEndDrag += OnEndDragCarList;
        }

        btn_next.onClick.RemoveAllListeners();
        btn_prev.onClick.RemoveAllListeners();
        btn_next.onClick.AddListener(() => {
            SelectNextCar();
        });
        btn_prev.onClick.AddListener(() => { 
            SelectPreviousCar();
        });
    }

    /// <summary>
    /// Besides removing the drag handlers, destroys the shadows, so carShadows must already have
    /// been built by AcceptSetCarShadows.
    /// </summary>
    protected override void OnDisable ()
    {
        base.OnDisable ();

        for (int i = 0; i < go_carDragPanelAry.Length; i++) {
            DragDropEventListener lst = DragDropEventListener.Get (go_carDragPanelAry [i]);
            lst.onDrag -= OnDragCarList;
            lst.onEndDrag -= OnEndDragCarList;
        }

        for (int i = 0; i < carShadows.Count; i++) {
            Destroy(carShadows[i]);
        }
    }
	#endregion

    /// <summary>
    /// Shows or hides the 3D car list together with this panel.
    /// </summary>
    public void ShowCarListVisible(bool isVisible)
    {
        carList.gameObject.SetActive(isVisible);
        gameObject.SetActive (isVisible);
    }

    /// <summary>
    /// Sets the car details.
    /// </summary>
    public void SetCarDetails()
    {
    }

	public void SetCarAbilityGraph()
	{
	}

	/// <summary>
	/// Builds one cell per car ID in PlayerDataManager.CarList, in that order, so cell i shows
	/// CarList[i]. SetParent with false keeps the prefab's local layout under the container.
	/// </summary>
	public void AcceptSetCarDataCells(){
        carDataCell = new List<SelectCarPanel_CarDataDisplay>();

        //Instantiating save data car
        var carDatas = GDM.PlayerDataManager.CarList;
        for (int i = 0; i < carDatas.Count; i++) {
            var carData = GDM.PlayerDataManager.GetRaceCarData(carDatas[i]);
            carDataCell.Add(Instantiate(pfb_carDataCell));
            carDataCell[i].transform.SetParent(carDataCellContainer.transform, false);
            carDataCell[i].AcceptDisplayValues(carData);

        }
        // The cells' GameObjects are handed to the layout and then deployed with focus starting at
        // index 0.
        List<GameObject> itemGOs = carDataCell.ConvertAll<GameObject>(ObjHandler.RetrieveGameObject);
        carDataCellContainer.GetComponent<TwitchyLayout>().AcceptSetItems(itemGOs);
        carDataCellContainer.onItemFocused += AtCarFocused;
        carDataCellContainer.AcceptDeploy(itemGOs, 0);
      }

    /// <summary>
    /// One dot per car in carList.Cars, then the selected car's dot is lit; this needs at least one
    /// car and a valid SelectedCarIdx.
    /// </summary>
    public void AcceptSetNumberDots()
    {
        numberDots = new List<TwitchyUI>();
        for (int i = 0; i < carList.Cars.Count; i++) {
            numberDots.Add(Instantiate<TwitchyUI>(pfb_numberDot));
            numberDots[i].transform.SetParent(numberDotsContainer.transform, false);
            numberDots[i].CurrentStateIndex = 0;
        }
        numberDots[carList.SelectedCarIdx].CurrentStateIndex = 1;
    }


    protected List<GameObject> carShadows;

    /// <summary>
    /// Each shadow goes onto the background canvas and into the scroller's Movers so it moves with
    /// the cells. Shadow i is offset by i times the average world spacing, so shadow 2 sits two
    /// spacings along, under cell 2.
    /// </summary>
    public void AcceptSetCarShadows()
    {
        carShadows = new List<GameObject>();
        //===============================
        //Set Object-Shadows for cars
        //===============================
        for (int i = 0; i < carList.Cars.Count; i++) {
            carShadows.Add(Instantiate<GameObject>(pfb_carShadow));
            MainUIController.Instance.BackgroundController.AcceptAddGOToBackCanvas(carShadows[i]);
            carDataCellContainer.Movers.Add(carShadows[i]);
            carShadows[i].transform.position += (float)i * carDataCellContainer.AvarageWorldDistanceBetweenItems;
        }

    }

    //Set anim lys after superclass setup
    public virtual void SetAnimations()
    {
        //Setting car animations into the car layer
        panelChangeAnimationController.LayeredAnimations[carAnimLayerLvl, 0] = carList.Cars[carDataCellContainer.CurrentFocusButtonIndex].Anims[0];
        // All three slots use the current focus index, so the chosen car, shadow and cell are the
        // ones focused when this runs.
        panelChangeAnimationController.LayeredAnimations[carAnimLayerLvl, 1] = carShadows[carDataCellContainer.CurrentFocusButtonIndex].GetComponent<Twitchy.Animation.TwitchyCustomLineAnimation>();
        //Setting car data cell into the data cell layer
        panelChangeAnimationController.LayeredAnimations[carDataCellAnimLayerLvl, 2] = carDataCellContainer.Items[carDataCellContainer.CurrentFocusButtonIndex].GetComponent<Twitchy.Animation.TwitchyCustomLineAnimation>();
    }


	#region implemented abstract members of UIPanelView

    /// <summary>
    /// Plays the view enter animation.
    /// </summary>
    /// <param name="callback">Callback.</param>
    public override void PlayViewEnterAnimation(Action callback)
    {
        base.PlayViewEnterAnimation(callback);
    }

    /// <summary>
    /// Plays the view leave animation.
    /// </summary>
    /// <param name="callback">Callback.</param>
    public override void PlayViewLeaveAnimation(Action callback)
    {
        // Slots are refilled from the focus at leave time and each animation is reset before the
        // base class plays the leave sequence.
        panelChangeAnimationController.LayeredAnimations[carAnimLayerLvl,0] = carList.Cars[carDataCellContainer.CurrentFocusButtonIndex].Anims[0];
        panelChangeAnimationController.LayeredAnimations[carAnimLayerLvl,0].AcceptReset();

        panelChangeAnimationController.LayeredAnimations[carAnimLayerLvl,1] = carShadows[carDataCellContainer.CurrentFocusButtonIndex].GetComponent<Twitchy.Animation.TwitchyCustomLineAnimation>();
        panelChangeAnimationController.LayeredAnimations[carAnimLayerLvl,1].AcceptReset();
        //Reset shadow & car Anim
        panelChangeAnimationController.LayeredAnimations[carDataCellAnimLayerLvl, 2] = carDataCellContainer.Items[carDataCellContainer.CurrentFocusButtonIndex].GetComponent<Twitchy.Animation.TwitchyCustomLineAnimation>();
        panelChangeAnimationController.LayeredAnimations[carDataCellAnimLayerLvl,2].AcceptReset();
        base.PlayViewLeaveAnimation(callback);
	}

    /// <summary>
    /// The focused cell's animation goes into slot [0,0] and is reset, and column 2 of the
    /// data-cell row is emptied before the base leave animation runs; this method does not touch
    /// the car and shadow slots.
    /// </summary>
    public void PlayViewLeaveAnimationWithoutCar(Action callback){
        //Setting car data cell animation into first layer
        panelChangeAnimationController.LayeredAnimations.AcceptSetCellNum(0, 0);
        panelChangeAnimationController.LayeredAnimations[0, 0] = carDataCellContainer.Items[carDataCellContainer.CurrentFocusButtonIndex].GetComponent<Twitchy.Animation.TwitchyCustomLineAnimation>();
        panelChangeAnimationController.LayeredAnimations[0,0].AcceptReset();

        panelChangeAnimationController.LayeredAnimations[carDataCellAnimLayerLvl,2] = null;
        base.PlayViewLeaveAnimation(callback);
    }
    #endregion

}
