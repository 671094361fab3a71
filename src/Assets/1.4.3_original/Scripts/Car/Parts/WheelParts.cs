/*
 * Spins a wheel part by val degrees about the x axis: BLWheel and FLWheel turn one way, every
 * other wheel part the opposite way.
 */
using UnityEngine;

public class WheelParts : Parts {

    public override void Animate (float val) {
        if(id == PartsID.BLWheel || id == PartsID.FLWheel) {
            CacheTransform.Rotate(Vector3.right, val);
        } else {
            CacheTransform.Rotate(Vector3.left, val);
        }
    }
}
