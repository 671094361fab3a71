/*
 * Hides every star, then shows the first num stars one at a time through a chain of delayed calls,
 * raising onStarShown after each star and the final callback once the chain ends.
 */
using System;
using UnityEngine;

/// <summary>
/// The stars won in a race, shown one after another.
/// </summary>
public class ResultStarBox : MonoBehaviour
{
    [SerializeField]
    private GameObject[] stars;
    [SerializeField]
    private float starInterval = 0.3f;

    public void SetStar(int num, Action onStarShown, Action callback)
    {
        this.HideStars();
        this.ShowStar(0, num, onStarShown, callback);
    }

    private void ShowStar(int index, int num, Action onStarShown, Action callback)
    {
        // The chain ends at num or at the array's length, so a larger num shows every star, and
        // num ≤ 0 calls back at once without any delay.
        if (index >= num || index >= this.stars.Length)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }

        // Each star waits starInterval, so three stars at 0.3 s appear at about 0.3, 0.6 and 0.9
        // s.
        TweenBridge.delayedCall(this.gameObject, this.starInterval, () =>
        {
            this.stars[index].SetActive(true);
            if (onStarShown != null)
            {
                onStarShown();
            }
            this.ShowStar(index + 1, num, onStarShown, callback);
        });
    }

    private void HideStars()
    {
        for (int i = 0; i < this.stars.Length; i++)
        {
            this.stars[i].SetActive(false);
        }
    }

    public void Skip(int num)
    {
        // Cancelling ends the pending chain, so SetStar's callback is not called.
        TweenBridge.cancel(this.gameObject);
        for (int i = 0; i < this.stars.Length; i++)
        {
            this.stars[i].SetActive(i < num);
        }
    }
}
