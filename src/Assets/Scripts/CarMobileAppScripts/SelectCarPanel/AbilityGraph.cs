using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The car's abilities drawn as a radar graph: one axis for each ability (PartsDataManager.CarAbility),
/// the value point of an axis sits at grade / maxGrade of the way to the axis end.
/// </summary>
public class AbilityGraph : MonoBehaviour
{
    [SerializeField] protected float maxGrade = 5f;
    [SerializeField] protected RectTransform center;
    [SerializeField] protected RectTransform[] axisEnds;
    [SerializeField] protected RectTransform[] valuePoints;
    [SerializeField] protected Text[] gradeTexts;

    protected float[] values = new float[0];

    public void SetAbilityValues(int idx, float grade)
    {
        if (values.Length != valuePoints.Length)
        {
            values = new float[valuePoints.Length];
        }
        values[idx] = Mathf.Clamp(grade, 0f, maxGrade);

        Vector2 origin = center.anchoredPosition;
        valuePoints[idx].anchoredPosition = Vector2.Lerp(origin, axisEnds[idx].anchoredPosition, values[idx] / maxGrade);

        if (gradeTexts != null && idx < gradeTexts.Length)
        {
            gradeTexts[idx].text = Mathf.FloorToInt(values[idx]).ToString();
        }
    }
}
