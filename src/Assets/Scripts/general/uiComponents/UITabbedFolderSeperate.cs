/*
 * A tab strip where the parallel arrays are indexed by tab number and currentTab is the shared
 * state. Clicking a tab gives it the selected sprite and swaps the two tabs' sibling positions. It
 * then hides the old content, shows the new one and reports the new index through onSwitchTab.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITabbedFolderSeperate : MonoBehaviour
{
    public System.Action<int> onSwitchTab;
    [SerializeField] protected WDButton[] tabsBtns;
    [SerializeField] protected GameObject[] tabs;
    [SerializeField] protected Image[] tabsImgs;
    [SerializeField] protected GameObject[] contents;
    [SerializeField] protected Image background;
    [SerializeField] protected Sprite unselectedTabSpr;
    [SerializeField] protected Sprite selectedTabSpr;
    /// <summary>
    /// Starts at 0, so the first OnEnable leaves contents as laid out in the scene.
    /// </summary>
    private int currentTab;

    protected void OnEnable()
    {
        // This returns early if tab 0 is already current, so on a first enable only the sprite
        // line below acts. After switching away, re-enabling swaps back to tab 0.
        SwitchTab(0);
        if (selectedTabSpr != null)
        {
            tabsImgs[0].sprite = selectedTabSpr;
        }

        for (int i = 0; i < tabs.Length; ++i)
        {
            int idx = i;// bug: if we use "i" directly, that will be always be the same value after enabling;
            // Assigned rather than added, so repeated enables don't stack handlers. tabsBtns needs
            // at least tabs.Length entries.
            tabsBtns[i].onClick = delegate { OnClickTab(idx); };
        }
    }

    protected void OnClickTab(int idx)
    {
        SwitchTab(idx);
    }

    public void SwitchTab(int idx)
    {
        // Choosing the current tab does nothing and fires no onSwitchTab.
        if (currentTab == idx)
        {
            return;
        }
        if (unselectedTabSpr != null)
        {
            tabsImgs[currentTab].sprite = unselectedTabSpr;
        }
        if (selectedTabSpr != null)
        {
            tabsImgs[idx].sprite = selectedTabSpr;
        }
        SwitchTabOrder(currentTab, idx);
    }

    public void SetTabVisible(int idx, bool visible)
    {
        if (tabsBtns.Length > idx)
        {
            tabsBtns[idx].gameObject.SetActive(visible);
        }
        if (tabs.Length > idx)
        {
            tabs[idx].gameObject.SetActive(visible);
        }
        if (tabsImgs.Length > idx)
        {
            tabsImgs[idx].gameObject.SetActive(visible);
        }
        if (contents.Length > idx)
        {
            contents[idx].gameObject.SetActive(visible);
        }
    }
    

    public GameObject GetContent(int index)
    {
        return contents[index];
    }

    private void SwitchTabOrder(int currentIdx, int nextIdx)
    {
        Transform currentTabTrans = tabs[currentIdx].transform;
        Transform nextTabTrans = tabs[nextIdx].transform;

        int idx = currentTabTrans.GetSiblingIndex();
        // Swaps the two sibling indexes. For example, with tabs at 0, 1 and 2, switching from 0 to
        // 2 moves tab 0 to 2 and tab 2 to 0.
        currentTabTrans.SetSiblingIndex(nextTabTrans.GetSiblingIndex());
        nextTabTrans.SetSiblingIndex(idx);

        contents[currentTab].SetActive(false);
        contents[nextIdx].SetActive(true);

        currentTab = nextIdx;
        
        if (onSwitchTab != null)
        {
            onSwitchTab(currentTab);
        }
    }
}
