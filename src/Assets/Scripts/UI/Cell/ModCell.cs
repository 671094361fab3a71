using UnityEngine;
using UnityEngine.UI;

/**
 * ItemCell을 활용한 Text형 Cell 모듈 Example
 * 표시해줄 Text정보가 2개일 경우 TextCell을 상속받아 사용한다. 
 */
public class ModCell : ItemTextCell
{
    [SerializeField] protected Text subText;	// ex) Mod

    /// <summary>
    /// Second line next to the inherited Text. A null or empty value hides subText and keeps the
    /// old text.
    /// </summary>
    public virtual string SubText
    {
        get { return subText.text; }
        set
        {
            subText.enabled = !string.IsNullOrEmpty(value);
            if (subText.enabled)
                subText.text = value;
        }
    }
}
