/*
 * Exposes a serialized set of container objects for one tabbed folder page.
 */
using UnityEngine;

public class UITabbedFolderContent : MonoBehaviour
{
    [SerializeField]
    protected GameObject[] contentScrollerContainer;

    public GameObject[] ContentScrollerContainer
    {
        get { return contentScrollerContainer;  }
    }
}
