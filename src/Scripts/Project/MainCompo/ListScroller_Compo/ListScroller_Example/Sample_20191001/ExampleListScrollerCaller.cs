/*
 * Fills three ListScroller instances with generated button data when the scene starts. Each
 * scroller gets its own data list, because ListScroller keeps the list it is given as its
 * ButtonsData. The first scroller gets three entries, pre-built clones and subscriptions to four
 * of its events. The second gets three entries with the default infinite loop. The third gets two
 * entries with the infinite loop switched off. The event handlers are empty and t only accumulates
 * elapsed time.
 */
using System.Collections.Generic;
using UnityEngine;
using ListScrollerCollections;

public class ExampleListScrollerCaller : MonoBehaviour {


    [SerializeField]
    ListScroller listScroller;
    [SerializeField]
    ListScroller listScroller_Hor;
    [SerializeField]
    ListScroller listScroller_NotInfiniteLoop;
	
    /// <summary>
    /// Separate list per scroller; sharing one would make every scroller see the same ButtonsData
    /// object.
    /// </summary>
    List<ListScroller_ButtonData> buttons_1 = new List<ListScroller_ButtonData>();
    List<ListScroller_ButtonData> buttons_2 = new List<ListScroller_ButtonData>();
    List<ListScroller_ButtonData> buttons_3 = new List<ListScroller_ButtonData>();

    /// <summary>
    /// Seconds since start, summed from Time.deltaTime each frame.
    /// </summary>
    float t;

	// Use this for initialization
	void CreateListScroller() {

        // Texts are "Button_0" to "Button_2"; the sprite stays null.
        for (var count = 0; count < 3; count++)
        {
            var data = new ListScroller_ButtonData("Button_" + count);
            buttons_1.Add(data);
        }

        listScroller.AcceptCreateButtons(buttons_1);
        // Called after AcceptCreateButtons, so the container already holds the buttons whose
        // clones it builds.
        listScroller.AcceptCreateNewClones();
        // Subscribed after creation, so any event raised while AcceptCreateButtons runs reaches
        // none of these handlers.
        listScroller.onButtonSelected += HandleButtonSelected;
        listScroller.onButtonClicked += HandleButtonClicked;
        listScroller.onButtonFocused += HandleButtonFocused;
        listScroller.onButtonHighlighted += HandleButtonHighlighted;
    }

    void CreateListScroller_Hor()
    {
        for (var count = 0; count < 3; count++)
        {
            var data = new ListScroller_ButtonData("Button_" + count);
            buttons_2.Add(data);
        }

        // Default arguments: infinite loop on, focus index 0, forced focus.
        listScroller_Hor.AcceptCreateButtons(buttons_2);
    }

    void CreateListScroller_NotInfiniteLoop()
    {
        for (var count = 0; count < 2; count++)
        {
            var data = new ListScroller_ButtonData("Button_" + count);
            buttons_3.Add(data);
        }

        // false turns the infinite loop off, and focus still defaults to index 0.
        listScroller_NotInfiniteLoop.AcceptCreateButtons(buttons_3,false);
    }


    /// <summary>
    /// Each Create method calls AcceptCreateButtons, which itself calls ReportSet before building
    /// buttons.
    /// </summary>
    void Start ()
    {
        CreateListScroller();
        CreateListScroller_Hor();
        CreateListScroller_NotInfiniteLoop();
    }

	
	// Update is called once per frame
	void Update ()
    {

        t += Time.deltaTime;

    }

    /// <summary>
    /// Receives the index forwarded by ListScroller.HandleButtonSelected; left empty in this
    /// example.
    /// </summary>
    public void HandleButtonSelected(int _buttonIndex)
    {
    }

    public void HandleButtonClicked(int _buttonIndex)
    {
    }

    public void HandleButtonFocused(int _buttonIndex)
    {
    }
    public void HandleButtonHighlighted(int _buttonIndex)
    {
    }
}
