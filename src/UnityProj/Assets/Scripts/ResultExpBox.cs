using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's level and exp bar in the story result. It counts from the exp before the race
/// to the exp after it, filling the bar once for every level gained.
/// </summary>
public class ResultExpBox : MonoBehaviour
{
    [SerializeField]
    private Text levelText;
    [SerializeField]
    private Text expText;
    [SerializeField]
    private Slider expBar;
    [SerializeField]
    private float fillTime = 0.5f;

    private Func<int, int> expGetter;

    private int level;
    private float exp;

    private int finalLevel;
    private float finalExp;

    public void Setup(int level, float exp, Func<int, int> expGetter)
    {
        this.expGetter = expGetter;
        this.finalLevel = level;
        this.finalExp = exp;
        this.SetExp(level, exp);
    }

    public void SetupFinalData(int level, float exp)
    {
        this.finalLevel = level;
        this.finalExp = exp;
    }

    private void SetExp(int level, float exp)
    {
        this.level = level;
        this.exp = exp;
        int maxExp = this.expGetter(level);

        this.levelText.text = "LV " + level;
        this.expText.text = Mathf.FloorToInt(exp) + "/" + maxExp;
        this.expBar.value = maxExp > 0 ? exp / maxExp : 1f;
    }

    public void StartCountExp(Action callback)
    {
        if (this.level >= this.finalLevel && this.exp >= this.finalExp)
        {
            this.SetExp(this.finalLevel, this.finalExp);
            callback();
            return;
        }

        // fill up to the end of this level, or to the final exp in the final level
        float targetExp = this.level < this.finalLevel ? this.expGetter(this.level) : this.finalExp;
        TweenBridge.value(this.gameObject, (float f) =>
        {
            this.SetExp(this.level, f);
        }, this.exp, targetExp, this.fillTime).setOnComplete(() =>
        {
            if (this.level < this.finalLevel)
            {
                this.SetExp(this.level + 1, 0f);
            }
            else
            {
                this.SetExp(this.level, targetExp);
            }
            this.StartCountExp(callback);
        });
    }

    public void Skip()
    {
        TweenBridge.cancel(this.gameObject);
        this.SetExp(this.finalLevel, this.finalExp);
    }
}
