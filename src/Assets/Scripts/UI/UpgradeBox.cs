/*
 * Switches a panel between a selection list and a confirm view. Back from the confirm view returns
 * to the list; back from the list raises onFinish. The coin and gem buttons raise their callbacks
 * with a fixed item id string, each only if a handler is set.
 */
using UnityEngine;

public class UpgradeBox : MonoBehaviour
{
    public System.Action onFinish;
    public System.Action<string> onUpgradeWithCoins;
    public System.Action<string> onUpgradeWithGem;
    public GameObject selectList;
    public GameObject comfirm;
    public void OnClickCoins()
    {
        onUpgradeWithCoins?.Invoke("item_obj_id");
    }
    public void OnClickGem()
    {
        onUpgradeWithGem?.Invoke("item_obj_id");
    }

    public void OnClickBack()
    {
        if (comfirm.activeSelf)
        {
            ShowSelecter();
        }
        else
        {
            onFinish?.Invoke();
        }
    }

    public void Setup()
    {
        ShowSelecter();
    }

    public void SelectItem(int idx)
    {
        ShowComfirm();
    }

    public void ShowSelecter()
    {
        selectList.SetActive(true);
        comfirm.SetActive(false);
    }

    public void ShowComfirm()
    {
        selectList.SetActive(false);
        comfirm.SetActive(true);
    }
}
