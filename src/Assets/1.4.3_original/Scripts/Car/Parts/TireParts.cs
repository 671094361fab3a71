/*
 * Tire slot whose size index picks a model scale and a car pivot height from two parallel arrays.
 */
using UnityEngine;
using System.Collections.Generic;

public class TireParts : Parts {

    [SerializeField] SizeType size;
    [SerializeField] float[] modelScales = new float[]{ 0.75f, 0.8f, 0.9f, 1f, 1.05f };
    [SerializeField] float[] carPivotHeights = new float[]{ 0.075f, 0.08f, 0.09f, 0.1f, 0.105f };

    public SizeType Size {
        get { 
            return size;  
        }
        set {
            size = value;
            // Right tires get a negative z scale to mirror the model; size index 1 gives (0.8,
            // 0.8, -0.8).
            if(id == PartsID.BRTire || id == PartsID.FRTire) {
                CacheTransform.localScale = new Vector3(1f, 1f, -1f) * modelScales[(int)size];
            } else {
                CacheTransform.localScale = Vector3.one * modelScales[(int)size];
            }
        }
    }

    /// <summary>
    /// Same index as the scale, so index 1 gives 0.08.
    /// </summary>
    public float CarPivotHeight {
        get { return carPivotHeights[(int)size]; }
    }
    

    public override void SetData (Dictionary<string, object> data) {
        base.SetData(data);
        
        isDummy = false;
    }


    /// <summary>
    /// Left tires turn about the right axis, the others about the left axis.
    /// </summary>
    public override void Animate (float val) {
        if(id == PartsID.BLTire || id == PartsID.FLTire) {
            CacheTransform.Rotate(Vector3.right, val);
        } else {
            CacheTransform.Rotate(Vector3.left, val);
        }
    }
}
