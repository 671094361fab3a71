using UnityEngine;
using UnityEngine.UI;

/**
 * ItemCell을 활용한 Text형 Cell 모듈 (단순 텍스트를 표시하는 Cell에서만 활용, 데이터 형변환을 통한 setter 처리는 별도의 Cell에서 처리)
 * 표시해줄 Text정보가 1개일 경우 해당 Base 캐쉬를 상속받아 사용한다.
 */
public class ItemTextCell : ItemCell
{
    [SerializeField] protected Text qtyText;
    
    /// <summary>
    /// A null or empty value hides qtyText and keeps the old text, so the getter returns it while
    /// hidden.
    /// </summary>
    public virtual string Text
    {
        get { return qtyText.text; }
        set
        {
            qtyText.enabled = !string.IsNullOrEmpty(value);
            if (qtyText.enabled)
                qtyText.text = value;
        }
    }
}
