/*
 * Spins the roller about its local vertical axis, left rollers opposite to right ones.
 */
using UnityEngine;

public class RollerParts : Parts {

    public override void Animate (float val) {
        if(id == PartsID.FLRoller || id == PartsID.MLRoller || id == PartsID.RLRoller) {
            CacheTransform.Rotate(Vector3.down, val);
        } else {
            CacheTransform.Rotate(Vector3.up, val);
        }
    }
}
