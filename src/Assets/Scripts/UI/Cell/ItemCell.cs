using System;
using UnityEngine;
using UnityEngine.UI;

/*
 * CSV 기반 게임 데이터를 구조 Class 객체로 표시해주는 UI Cell
 * 코딩으로 처리할 경우, 클래스 원본 변환 -> 데이터 구조 객체(String) 변환 -> json String 변환 -> 실제 사용할 Class 객체 SET
 * 위와 같은 과정을 처리해야함. -> 클래스 정보가 변경되면 , 관련되서 수정해야할 부분이 많아서 이를 보완하고자 제작하게 됨.
 */

/**
 * UI Cell의 가장 기초가 되는 Component
 * 표시해줄 정보가 2개이상인 UI Cell은 이 클래스를 상속받은 후, 추가 Component Property를 추가 한다음, virtual property를 overriding 하여 처리하면된다. 
 */
public class ItemCell : MonoBehaviour
{
    [SerializeField] protected RectTransform cacheTransform;    // Container의 Local Position을 활용하기 때문에 Accesser를 통해 Transform리턴
    [SerializeField] protected Image iconImg;

    /// <summary>
    /// Falls back to this object's transform when none was assigned. The cast throws if the object
    /// has no RectTransform.
    /// </summary>
    public virtual RectTransform rectTransform
    {
        get
        {
            if (cacheTransform == null)
                cacheTransform = (RectTransform)transform;
            return cacheTransform;
        }
    }
    
    /// <summary>
    /// Colour passes straight through to iconImg.
    /// </summary>
    public virtual Color color
    {
        get { return iconImg.color; }
        set { iconImg.color = value; }
    }

    public virtual Sprite icon
    {
        get { return iconImg.sprite; }
        set
        {
            // A null sprite hides the image. The previous sprite stays assigned, so the getter
            // still returns it.
            iconImg.enabled = value != null;
            if (iconImg.enabled)
                iconImg.sprite = value;
        }
    }

    public Image IconImage
    {
        get { return iconImg; }
    }
}
