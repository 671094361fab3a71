/*
 * Places markers along a background bar at x = bar width × progress. SetCarPoint sizes the
 * progress array, moves the player's marker into slot 0 and shows one marker per car.
 * UpdateCarPoint then moves a car's marker and records its progress.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBox : MonoBehaviour
{
    [SerializeField]
    private Image bgImage;
    [SerializeField]
    private Image[] carPoints;
    [SerializeField]
    private Image[] lapPoints;
    [SerializeField]
    private float[] carprogress;

    public float[] CarProgress
    {
        get { return carprogress; }
    }

    public void SetPlayerCarIndex(int carIdx)
    {
        if(carIdx == 0)
        {
            return;
        }

        List<Image> carList = new List<Image>(carPoints);
        // Swapping images 0 and carIdx gives the player car slot 0's marker. The swap acts on the
        // current array, so a second call with the same index swaps the two back.
        Util.Swap(carList, 0, carIdx);

        this.carPoints = carList.ToArray();
    }

    public void SetLapPoints(float[] lapProgs)
    {
        for(int i = 0; i < this.lapPoints.Length; i++)
        {
            if (i < lapProgs.Length)
            {
                this.lapPoints[i].enabled = true;
                // Example: a bar 400 wide and a lap progress of 0.25 put the lap marker at x =
                // 100.
                this.lapPoints[i].rectTransform.anchoredPosition = bgImage.rectTransform.sizeDelta.x * lapProgs[i] * Vector2.right;
            }
            else
            {
                this.lapPoints[i].enabled = false;
            }
        }
    }

    public void SetCarPoint(int numOfCar, int playerIdx)
    {
        this.carprogress = new float[numOfCar];
        this.SetPlayerCarIndex(playerIdx);

        for(int i = 0; i < this.carPoints.Length; i++)
        {
            if(i < numOfCar)
            {
                this.carPoints[i].enabled = true;
            }
            else
            {
                this.carPoints[i].enabled = false;
            }
        }
    }

    public void UpdateCarPoint(int idx, float progress)
    {
        // A progress of 1 puts the marker at the bar's full width, and 0 at its start.
        if(idx < this.carPoints.Length)
        {
            this.carprogress[idx] = progress;
            this.carPoints[idx].rectTransform.anchoredPosition = bgImage.rectTransform.sizeDelta.x * progress * Vector2.right;
        }
    }

}
