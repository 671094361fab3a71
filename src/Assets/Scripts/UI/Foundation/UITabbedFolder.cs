/*
 * Shows one content object at a time, chosen by clicking tab buttons, with tab i paired to
 * contents[i]. Switching swaps the two buttons' places among their siblings, hides the old content
 * and shows the new, records currentTab and raises onSwitchTab.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITabbedFolder : MonoBehaviour
{
    [SerializeField]
    protected Button[] tabs;

    [SerializeField]
    protected Image[] tabsImgs;

    [SerializeField]
    protected GameObject[] contents;

    [SerializeField]
    protected Image background;
    protected int currentTab;

    public event System.Action<int> onSwitchTab;

    public Image[] TabsImgs {
        get { return tabsImgs; }
    }

    public GameObject[] Contents
    {
        get { return contents;  }
    }

    /// <summary>
    /// Each time the folder is enabled it returns to tab 0 before adding listeners. The idx copy
    /// gives each lambda its own index; capturing i directly would give every tab the final loop
    /// value.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (currentTab != 0)
        {
            SwitchTabOrder(currentTab, 0);
        }

        for(int i = 0; i < tabs.Length; i++)
        {
            int idx = i;
            tabs[i].onClick.AddListener(() => OnClickTab(idx));
        }
    }

    /// <summary>
    /// Clears the button listeners so that the next OnEnable does not add a second set.
    /// </summary>
    private void OnDisable()
    {
        foreach(Button btn in tabs)
        {
            btn.onClick.RemoveAllListeners();
        }
    }

    protected virtual void OnClickTab(int idx)
    {
        if (currentTab == idx) return;

        SwitchTabOrder(currentTab, idx);        
    }

    public GameObject GetContent(int index)
    {
        return contents[index];
    }

    /// <summary>
    /// Swapping sibling indices exchanges the two buttons' draw order and layout places. The
    /// content hidden is the one at the stored currentTab.
    /// </summary>
    public void SwitchTabOrder(int currentIdx, int nextIdx)
    {
        Transform currentTabTrans = tabs[currentIdx].transform;
        Transform nextTabTrans = tabs[nextIdx].transform;

        int cachedSiblingIdx = currentTabTrans.GetSiblingIndex();
        currentTabTrans.SetSiblingIndex(nextTabTrans.GetSiblingIndex());
        nextTabTrans.SetSiblingIndex(cachedSiblingIdx);

        contents[currentTab].SetActive(false);
        contents[nextIdx].SetActive(true);

        currentTab = nextIdx;

        if(onSwitchTab != null)
        {
            onSwitchTab(currentTab);
        }
    }
}
