/*
 * Three-image banner carousel cycling through a sprite array. SetBannerImages places three images
 * one bannerOffset apart around the centre. Next and Back move the image leaving one side to the
 * other, give the incoming image the current sprite, and tween every image one offset over 0.2
 * seconds. The animating flag drops moves requested mid-tween. Each finished move restarts the
 * auto-scroll timer, which OnEnable starts and OnDisable cancels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.UI;
using Facebook.Unity;


public class ScrollBanner : MonoBehaviour {

    /// <summary>
    /// SetBannerImages turns this off when there is only one sprite.
    /// </summary>
    [SerializeField] private bool autoScroll = true;
    [SerializeField] private float autoScrollTime = 10f;

    public Action<int> OnClickBanner;

    [SerializeField] private Image bannerPrefab;
    [SerializeField] private List<Image> banners;
    /// <summary>
    /// Index into bannerSprites of the centred banner; ClickBanner reports it.
    /// </summary>
    [SerializeField] private int currentIndex;
    [SerializeField] private float bannerOffset;
    [SerializeField] private RectTransform bannerHolder;

    private DragDropEventListener dragDropEventListener;
    [SerializeField] private Sprite[] bannerSprites;
    private bool animating;
    
    void OnEnable(){
        StartAutoScroll();
    }

    void OnDisable(){
        CancelAutoScroll();
    }
    
    public void StartAutoScroll(){
        if(autoScroll){
            // Cancelling first keeps at most one pending timer on this object, and it also stops
            // any tween running on it.
            TweenBridge.cancel(this.gameObject);
            TweenBridge.delayedCall(this.gameObject, autoScrollTime, ()=>{
                Next();
            });
        }
    }

    public void CancelAutoScroll(){
        TweenBridge.cancel(this.gameObject);
    }

    public void Next(){
        if(animating){
            return;
        }
        if(banners == null || banners.Count == 0){
            return;
        }
        animating = true;
        currentIndex++;
        // Wraps forward, e.g. with 3 sprites index 2 becomes 0.
        if(currentIndex >= bannerSprites.Length){
            currentIndex = 0;
        }
        // Before the shift, index 2 is the right image, which slides into the centre, so it takes
        // the new current sprite.
        banners[2].sprite = bannerSprites[currentIndex];

        Vector2 pos = Vector2.zero;

        // The leftmost image is moved one offset beyond the rightmost and appended, keeping the
        // list ordered left to right.
        pos = banners[banners.Count - 1].rectTransform.anchoredPosition;
        pos.x += bannerOffset;

        var first = banners[0];
        banners.RemoveAt(0);
        first.rectTransform.anchoredPosition = pos;
        banners.Add(first);

        // Start positions are captured so each tween step adds to fixed values instead of
        // accumulating.
        var origPos = new Vector2[banners.Count];
        for(int i = 0; i < banners.Count; i++){
            origPos[i] = banners[i].rectTransform.anchoredPosition;
        }

        // Moves everything from 0 to -bannerOffset, one slot to the left.
        TweenBridge.value(this.gameObject, (val)=>{
            for(int i = 0; i < banners.Count; i++){
                pos = origPos[i];
                pos.x += val;
                banners[i].rectTransform.anchoredPosition = pos;
            }
        }, 0, -bannerOffset, 0.2f).setOnComplete(()=>{
            animating = false;
            StartAutoScroll();
        });
    }

    public void Back(){
        if(animating){
            return;
        }
        if(banners == null || banners.Count == 0){
            return;
        }
        animating = true;
        currentIndex--;
        if(currentIndex < 0){
            currentIndex = bannerSprites.Length - 1;
        }
        // The left image slides into the centre on Back, so it takes the new current sprite.
        banners[0].sprite = bannerSprites[currentIndex];

        Vector2 pos = Vector2.zero;

        pos = banners[0].rectTransform.anchoredPosition;
        pos.x -= bannerOffset;
        
        // The rightmost image is moved one offset before the leftmost and inserted at the front.
        var last = banners[banners.Count - 1];
        banners.RemoveAt(banners.Count - 1);
        last.rectTransform.anchoredPosition = pos;
        banners.Insert(0, last);

        var origPos = new Vector2[banners.Count];
        for(int i = 0; i < banners.Count; i++){
            origPos[i] = banners[i].rectTransform.anchoredPosition;
        }

        TweenBridge.value(this.gameObject, (val)=>{
            for(int i = 0; i < banners.Count; i++){
                pos = origPos[i];
                pos.x += val;
                banners[i].rectTransform.anchoredPosition = pos;
            }
        }, 0, bannerOffset, 0.2f).setOnComplete(()=>{
            animating = false;
            StartAutoScroll();
        });
    }

    public void ClickBanner(){
        OnClickBanner?.Invoke(currentIndex);
    }

    public void SetBannerImages(Sprite[] spList){
        bannerSprites = spList;
        banners = new List<Image>();

        var pos = Vector2.zero;
        for(int i = 0; i < 3; i++){
            var b = Instantiate(bannerPrefab);
            b.rectTransform.SetParent(bannerHolder);
            b.rectTransform.localScale = Vector3.one;
            // For i = 0, 1 and 2 this gives x = -offset, 0 and +offset.
            pos.x = ((i-1) * bannerOffset);
            b.rectTransform.anchoredPosition = pos;
            b.gameObject.SetActive(true);
            // The modulo repeats sprites when there are fewer than three, e.g. a single sprite
            // fills all three images.
            b.sprite = spList[ i % spList.Length ];
            banners.Add(b);
        }

        dragDropEventListener = bannerHolder.gameObject.AddComponent<DragDropEventListener>();
        dragDropEventListener.onDrag += HandleOnDrag;
        dragDropEventListener.onEndDrag += HandleOnEndDrag;
        dragDropEventListener.onDrop += HandleOnDrop;

        // The middle image shows sprite 1 % length, e.g. index 0 when only one sprite exists.
        currentIndex = 1 % spList.Length;   // the middle banner's

        if(spList.Length == 1){
            autoScroll = false;
        }
    }

    void HandleOnDrag(Vector2 delta){
    }

    void HandleOnEndDrag(Vector2 delta){
    }

    void HandleOnDrop(Vector2 delta){
    }
}
