/*
 * Add-car slot component holding a glow animation reference. AcceptStartCrossGlowing runs a
 * one-time Set, guarded by isSet.
 */
using UnityEngine;

using Twitchy.WorldDynamic;

public class CarSelect3DWorld_AddCarSlot : MonoBehaviour {
    [SerializeField]
    protected TwitchyMaterialColorDynamic glowCrossAnim;

    protected bool isSet = false;

    protected void Set() {
        if (isSet) {
            return;
        }
        isSet = true;
    }

    public void AcceptStartCrossGlowing() {
        Set();
    }
}
