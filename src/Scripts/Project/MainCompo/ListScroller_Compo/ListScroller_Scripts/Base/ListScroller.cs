/*
 * ListScroller is the public front of a scrolling button list and passes almost all work to its
 * ListScroller_ButtonContainer. Set links the container's events to this object's public delegates
 * and hooks drag input from a DragDropEventListener on this object or on DragPlane. It then caches
 * the canvas camera and sets up the container. AcceptCreateButtons records button data, destroys
 * the earlier buttons on a repeated call, and hands the data list and buttonSetter to the
 * container, which creates and focuses the buttons. Drag deltas are scaled by dragSpeedMultiply
 * before forwarding. Index-based focus requests are bounds-checked against ButtonsData first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;

namespace ListScrollerCollections
{
    /// <summary>
    /// Derives from TwitchyObject, whose isAutoSet and ReportSet drive when Set runs.
    /// </summary>
    public class ListScroller : TwitchyObject
    {
        #region Fields

        /// <summary>
        /// ボタンのSetter。ボタンのSetで使用
        /// </summary>
        public Action<int, ListScroller_Button> buttonSetter = null;

        #region ScrollingFields

        /// <summary>
        /// 縦方向のスクロールか
        /// </summary>
        [SerializeField]
        protected bool isVerticalScroll = true;
        /// <summary>
        /// Emulate3D、色々な要素が目の位置に動いているため、ScalingやTransparency、ClickなどのPositionが決められた
        /// Transformの設定は手動で行う必要がある。
        /// </summary>
        [SerializeField]
        protected bool isEmulating3D = false;
        /// <summary>
        /// 一定の時間内でタップされていた時、直ちにボタンポジションを調整する(遅いスワイプなので感覚が狂う)
        /// </summary>
        [SerializeField]
        protected bool isPolishingClickPosition = true;
        /// <summary>
        /// ドラッグスピードの調整
        /// </summary>
        [SerializeField]
        protected float dragSpeedMultiply = 1;

        #endregion

        #region ButtonDataFields

        /// <summary>
        /// ボタンのデータ
        /// </summary>
        protected List<ListScroller_ButtonData> buttonsData;
        /// <summary>
        /// クローンも含むボタンのデータ
        /// </summary>
        protected List<ListScroller_ButtonData> buttonsAndCloneData = new List<ListScroller_ButtonData>();
        /// <summary>
        /// ボタンのコンテナ。主にボタン制御関連の処理を行います
        /// </summary>
        [SerializeField]
        protected ListScroller_ButtonContainer buttonContainer;
        #endregion

        #region ListScrollingFields

        /// <summary>
        /// InfiniteLoopスクロールするか
        /// </summary>
        protected bool isInfiniteLoopList = true;
        #endregion

        #region CalculatorFields

        /// <summary>
        /// ボタンの表示率を計算するのに使用されるクラス
        /// </summary>
        [SerializeField]
        protected ListScroller_VisibilityChangeArea visiblilityChangeArea;
        /// <summary>
        /// ボタンのハイライト率を計算するのに使用されるクラス
        /// </summary>
        [SerializeField]
        protected RatioSensor2D highlightArea;
        #endregion

        #region OtherProcessorFields

        /// <summary>
        /// Set reads Can.worldCamera, so a canvas must be assigned before Set runs.
        /// </summary>
        [SerializeField]
        protected Canvas canvas = null;

        /// <summary>
        /// When null, drag events are listened for on this scroller's own GameObject instead.
        /// </summary>
        [SerializeField]
        protected GameObject dragPlane = null;

        /// <summary>
        /// Filled from the canvas's worldCamera during Set; null until then.
        /// </summary>
        protected Camera cam = null;

        /// <summary>
        /// ボタンがタップされる時に呼ぶ関数
        /// </summary>
        public Delegate.IntDelegate onButtonSelected;
        /// <summary>
        /// ボタンがクリックされる時に呼ぶ関数
        /// </summary>
        public Delegate.IntDelegate onButtonClicked;
        /// <summary>
        /// ボタンにフォーカスされる時に呼ぶ関数
        /// </summary>
        public Delegate.IntDelegate onButtonFocused;
        /// <summary>
        /// ボタンにハイライトされる時に呼ぶ関数
        /// </summary>
        public Delegate.IntDelegate onButtonHighlighted;
        /// <summary>
        /// 最も近いボタンが変わる時に呼ぶ関数（なでていく時、最も近いのボタンが変わるたびに呼ばれる）
        /// </summary>
        public Delegate.IntDelegate onButtonClosestChanged;
        /// <summary>
        /// セット完了時に呼ぶ関数
        /// </summary>
        public Delegate.VoidDelegate onIsSet;
        /// <summary>
        /// ボタンが生成された時に呼ぶ関数
        /// </summary>
        public Delegate.VoidDelegate onButtonsCreated;
        /// <summary>
        /// スクロールが始まった時に呼ぶ関数
        /// </summary>
        public Delegate.VoidDelegate onStartScrolling;
        /// <summary>
        /// ボタンが移動される時に呼ぶ関数
        /// </summary>
        public Action<Vector3> onButtonsMove;
        #endregion

        #endregion

        #region Properties

        public bool IsVerticalScroll { get { return isVerticalScroll; } }
        public bool IsEmulating3D { get { return isEmulating3D; } }
        public bool IsPolishingClickPosition { get { return isPolishingClickPosition; } }

        /// <summary>
        /// ボタンのデータのPropety
        /// </summary>
        public List<ListScroller_ButtonData> ButtonsData
        {
            get { return buttonsData; }
        }

        public List<ListScroller_ButtonData> ButtonsAndCloneData { get { return buttonsAndCloneData; } }

        public bool IsInfiniteLoopList { get { return isInfiniteLoopList; } }

        public bool IsHasCloneButtons { get { return buttonContainer.IsHasCloneButtons; } }

        /// <summary>
        /// セットされるかどうか
        /// </summary>
        public bool IsSet { get { return isSet; } }
        /// <summary>
        /// 現在のフォーカスボタンのインデックスのPropety
        /// </summary>
        public int CurrentFocusButtonIndex
        {
            get { return ButtonContainer.CurrentFocusButtonIndex; }
        }
        /// <summary>
        /// 現在のフォーカスボタンのインデックスのPropety（クローンならクローンした先のインデックスになる）
        /// </summary>
        public int CurrentFocusRealButtonIndex
        {
            get { return ButtonContainer.RetrieveRealButtonIndex(
                    ButtonContainer.Buttons[ButtonContainer.CurrentFocusButtonIndex]); }
        }

        /// <summary>
        /// Together these tell AcceptCreateButtons whether earlier buttons exist: the counter goes
        /// up on every call, and the number is copied from it once creation finishes.
        /// </summary>
        protected int buttonListCreatedTimes = 0;
        protected int currentButtonCreatedNo = 0;

        public ListScroller_ButtonContainer ButtonContainer { get { return buttonContainer; } }
        public ListScroller_VisibilityChangeArea VisiblilityChangeArea { get { return visiblilityChangeArea; } }
        public RatioSensor2D HighlightArea { get { return highlightArea; } }

        public Canvas Can { get { return canvas; } set { canvas = value; } }

        public GameObject DragPlane { get { return dragPlane; } set { dragPlane = value; } }

        public Camera Cam { get { return cam; } }

        /// <summary>
        /// マウスクリックする前のポジションを保存する（マウスleg処理で使用）
        /// </summary>
        protected Vector3 lastTouchPos;


        #endregion

        #region Method

        #region ----------Initializing Methods----------

        /// <summary>
        /// セット
        /// </summary>
        protected override void Set()
        {
            // The previous activeSelf is kept so the object can be returned to that state after
            // setup, even though setup forces it active.
            bool isActive = gameObject.activeSelf;

            gameObject.SetActive(true);


            // Container events are forwarded through the virtual HandleButton* methods, so
            // subclasses can intercept them before the public delegates fire.
            buttonContainer.onButtonSelected += HandleButtonSelected;
            buttonContainer.onButtonClicked += HandleButtonClicked;
            buttonContainer.onButtonFocused += HandleButtonFocused;
            buttonContainer.onButtonHighlighted += HandleButtonHighlighted;
            buttonContainer.onButtonClosestChanged += HandleButtonClosestChanged;

            // Assignment rather than +=, so it replaces any handler already on the container. The
            // lambda reads onStartScrolling when it runs, so subscribers added after Set are still
            // reached.
            buttonContainer.onStartScrolling = () => { Delegate.SafeCall(onStartScrolling); };

            // Same late lookup as above, with an explicit null check before invoking.
            buttonContainer.onButtonsMove = (_vector) => { if (onButtonsMove != null) onButtonsMove(_vector); };

            // Exactly one drag source is hooked: DragPlane if assigned, otherwise this GameObject.
            if(DragPlane == null)
            {
                DragDropEventListener.Get(gameObject).onDrag += HandlePlayerDragging;
                DragDropEventListener.Get(gameObject).onEndDrag += HandlePlayerEndDragging;
            }
            else
            {

                DragDropEventListener.Get(DragPlane).onDrag += HandlePlayerDragging;
                DragDropEventListener.Get(DragPlane).onEndDrag += HandlePlayerEndDragging;
            }

            // Requires Can to be non-null at this point, otherwise this line throws.
            cam = Can.worldCamera;


            // Runs after the camera is cached and all forwarding is attached, passing this
            // scroller to the container.
            buttonContainer.Set(this);

            // onIsSet fires while the object is still forced active, before the original active
            // state is restored.
            Delegate.SafeCall(onIsSet);

            gameObject.SetActive(isActive);

            base.Set();

        }

       
        
        #endregion

        #region ---------ExternalCalledMethods----------

        /// <summary>
        /// 外部から使われる関数
        /// </summary>
        /// <param name="_buttonIndex"></param>
        public virtual void HandleButtonSelected(int _buttonIndex)
        {
            // With no subscriber the event is dropped; the index is whatever the container
            // reported.
            if(onButtonSelected != null)
            onButtonSelected(_buttonIndex);
        }

        /// <summary>
        /// ボタンがクリックされる時に呼ぶ
        ///　外部から使われる関数
        /// </summary>
        /// <param name="_buttonIndex"></param>
        public virtual void HandleButtonClicked(int _buttonIndex)
        {
            if (onButtonClicked != null)
                onButtonClicked(_buttonIndex);
        }

        /// <summary>
        /// ボタンがフォーカスされる時に呼ぶ
        ///　外部から使われる関数
        /// </summary>
        /// <param name="_buttonIndex"></param>
        public virtual void HandleButtonFocused(int _buttonIndex)
        {
            if (onButtonFocused != null)
                onButtonFocused(_buttonIndex);
        }

        /// <summary>
        /// ボタンがハイライトされる時に呼ぶ
        ///　外部から使われる関数
        /// </summary>
        /// <param name="_buttonIndex"></param>
        public virtual void HandleButtonHighlighted(int _buttonIndex)
        {
            if (onButtonHighlighted != null)
                onButtonHighlighted(_buttonIndex);
        }

        /// <summary>
        /// 最もクローズのボタンが変る時に呼ぶ(多分使われない)
        ///　外部から使われる関数
        /// </summary>
        public virtual void HandleButtonClosestChanged(int _buttonIndex)
        {
            // Forwards each change of the closest button to any subscriber, as the container
            // reports it.
            if (onButtonClosestChanged != null)
                onButtonClosestChanged(_buttonIndex);
        }
        #endregion

        #region ----------InputHandling----------

        /// <summary>
        /// 外部から使われる関数
        /// プレイヤーがなでている時、呼ぶ
        /// </summary>
        /// <param name="touchesDelta"></param>
        public void HandlePlayerDragging(Vector2 touchesDelta)
        {

            // Example: multiplier 2 turns a delta of (0, 5) into (0, 10); a multiplier of 0 stops
            // drag movement.
            touchesDelta *= dragSpeedMultiply;
            buttonContainer.PlayerDragging(touchesDelta);
        }


        /// <summary>
        /// 外部から使われる関数
        /// プレイヤーがドラッグが終了する時呼ぶ
        /// </summary>
        /// <param name="touchesDelta"></param>
        public void HandlePlayerEndDragging(Vector2 touchesDelta)
        {
            // The release delta is scaled the same way as during dragging, so both agree on speed.
            touchesDelta *= dragSpeedMultiply;
            buttonContainer.PlayerEndDragging(touchesDelta);
        }
        #endregion

        #region ---------OtherMethods--------

        /// <summary>
        /// ボタンを取得
        /// </summary>
        public List<ListScroller_Button> GetButtons()
        {
            // Copies only the first ButtonsData.Count entries of the container's list. This relies
            // on the real buttons sitting at its start in data order, and needs
            // AcceptCreateButtons to have run so that ButtonsData is not null.
            List<ListScroller_Button> buttonsResult = new List<ListScroller_Button>();

            for (int i = 0; i < ButtonsData.Count; i++)
            {
                buttonsResult.Add(buttonContainer.Buttons[i]);
            }

            return buttonsResult;
        }
        /// <summary>
        /// ボタンを取得
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public ListScroller_Button GetButton(int idx)
        {
            // No bounds check; idx indexes the container list directly and may point at a clone.
            return buttonContainer.Buttons[idx];
        }

        /// <summary>
        /// クローンも含むボタンを取得
        /// </summary>
        public List<ListScroller_Button> GetButtonsAndClones()
        {
            // Returns the container's own list, not a copy.
            return buttonContainer.Buttons;
        }


        #region InteractablePropertyHandling
        /// <summary>
        /// インタラクタブル
        /// インタラクタブルをすれば、外部から使われる関数のように他の動作をさせない
        /// 非インタラクタブルすれば、スワイプ・クリック・ハイライト・フォーカスなどができず
        /// 内部処理も止まり、表示率のみ作用される。
        /// </summary>
        public bool IsInteractable
        {
            // Both get and set go straight to the container, which holds the only copy of this
            // flag.
            set { buttonContainer.IsInteractable = value; }
            get { return buttonContainer.IsInteractable; }
        }

        #endregion

        #region ExternalCalledMethods

        /// <summary>
        /// リストとリストの順序を作る
        /// </summary>
        /// <param name="_buttonsData"></param>
        /// <param name="_isInfiniteLoopList"></param>
        /// <param name="_focusIndex"></param>
        /// <param name="_isForceFocus"></param>
        public void AcceptCreateButtons(List<ListScroller_ButtonData> _buttonsData
              , bool _isInfiniteLoopList = true, int _focusIndex = 0, bool _isForceFocus = true)
        {
            // isInfiniteLoopList is not serialized; this call is the only place in this class that
            // changes it.
            isInfiniteLoopList = _isInfiniteLoopList;
            buttonListCreatedTimes++;

            // ReportSet is requested before any container work on every creation call.
            ReportSet();

            // First call: counter 1, number 0, so nothing is destroyed. Second call: counter 2,
            // number 1, so the old buttons are destroyed and a fresh combined list replaces the
            // old one.
            if (buttonListCreatedTimes != currentButtonCreatedNo && currentButtonCreatedNo != 0)
            {
                buttonContainer.AcceptDestroyButtons();
                buttonsAndCloneData = new List<ListScroller_ButtonData>();
            }


            // Stores the caller's list reference, so later edits to that list show through
            // ButtonsData and the focus bounds checks.
            buttonsData = _buttonsData;

            // Entries are appended to ButtonsAndCloneData, which the container receives as the
            // same list object.
            for (int i = 0; i < _buttonsData.Count; i++)
                ButtonsAndCloneData.Add(ButtonsData[i]);

            // buttonSetter is passed at this moment, so it must be assigned before this call to
            // affect these buttons.
            buttonContainer.AcceptCreateButtons(ButtonsAndCloneData, buttonSetter);
            // Focus index defaults to 0 and is forwarded without the bounds check used by the
            // public focus methods.
            buttonContainer.AcceptFocusButton(_focusIndex, _isForceFocus);

            // Marks this creation as complete, so the next call will destroy these buttons first.
            currentButtonCreatedNo = buttonListCreatedTimes;

            Delegate.SafeCall(onButtonsCreated);
        }
        /// <summary>
        /// クローンボタンを作る
        /// クローンボタンをスクロールによって不定数に作られるため、リストのフォーカスが帰る時などは大丈夫
        /// が、簡単でCloneButton配列の最大数をセットしたい場合がある
        /// </summary>
        public void AcceptCreateNewClones()
        {
            buttonContainer.AcceptCreateNewClones();
        }
        /// <summary>
        /// 特定のインデックスのボタンをフォーカスする
        /// </summary>
        /// <param name="_focusIndex"></param>
        public void AcceptFocusButton(int _focusIndex)
        {
            // Shorthand that always forces focus and lets clones be focused.
            AcceptFocusButton(_focusIndex, true);
        }

        /// <summary>
        /// 特定のインデックスのボタンをフォーカスする
        /// </summary>
        /// <param name="_focusIndex"></param>
        /// <param name="_isCloneFocusable">クローンの時、フォーカスの位置を把握</param>
        public void AcceptFocusButton(int _focusIndex,bool _isForceFocus,bool _isCloneFocusable = true)
        {
            // Indices outside 0..Count−1 are ignored silently: with 3 buttons, 3 or −1 does
            // nothing.
            if (_focusIndex >= ButtonsData.Count || _focusIndex < 0)
                return;
            else
                buttonContainer.AcceptFocusButton(_focusIndex, _isForceFocus, _isCloneFocusable);
        }
        /// <summary>
        /// 特定のインデックスのボタンをフォーカスする
        /// フォーカスする前に、ボタンポジションをとRatioSensor2Dリセットする
        /// </summary>
        /// <param name="_focusIndex"></param>
        public void AcceptFocusButtonImmediately(int _focusIndex)
        {
            // Same silent bounds check against ButtonsData as the normal focus call.
            if (_focusIndex >= ButtonsData.Count || _focusIndex < 0)
                return;
            else
                buttonContainer.AcceptFocusButtonImmediately(_focusIndex);
        }
 
        /// <summary>
        /// 次のボタンをフォーカスする
        /// </summary>
        /// <param name="_isNext"></param>
        public void AcceptFocusNextButton(bool _isNext)
        {
            AcceptFocusNextButton(_isNext, true);
        }

        /// <summary>
        /// 次のボタンをフォーカスする
        /// </summary>
        /// <param name="_isNext"></param>
        public void AcceptFocusNextButton(bool _isNext,bool _isForceFocus)
        {
            // Unlike index focusing, no bounds check is made here; the container decides what next
            // or previous means.
            ButtonContainer.AcceptFocusNextButton(_isNext, _isForceFocus);
        }

        public void AcceptResetItemsPos()
        {
            ButtonContainer.AcceptResetItemsPos();
        }
        #endregion

        #endregion
        #region ----------Monobehaviour Methods----------
        void Start()
        {
            // isAutoSet comes from the base class; when false, Set waits for a later ReportSet,
            // such as the one inside AcceptCreateButtons.
            if(isAutoSet)
                ReportSet();
        }

        #endregion
        #endregion



    }
}
