using UnityEngine;

using Twitchy.WorldDynamic;

/// <summary>
/// The frame that marks the focused car in the 3D car select world.
/// It glows by state (ColorDynamic: 0 moving, 1 on a car, 2 on an add-car slot)
/// and shows the roller set-up of the focused car.
/// </summary>
public class CarSelectFrame : MonoBehaviour {
    [SerializeField]
    protected TwitchyMaterialColorDynamic colorDynamic;
    [SerializeField]
    protected Renderer[] frameRenderers;
    /// <summary> one object for each RollerWidthSetUp </summary>
    [SerializeField]
    protected GameObject[] rollerWidthObjs;
    /// <summary> one object for each RollerPosSetUp </summary>
    [SerializeField]
    protected GameObject[] rollerPosObjs;

    protected Transform cacheTransform;
    protected RollerWidthSetUp rollerWidth = RollerWidthSetUp.Unable;
    protected RollerPosSetUp rollerPos = RollerPosSetUp.Unable;

    public Transform CacheTransform {
        get {
            if (cacheTransform == null) {
                cacheTransform = transform;
            }
            return cacheTransform;
        }
    }

    public TwitchyMaterialColorDynamic ColorDynamic { get { return colorDynamic; } }

    /// <summary>
    /// the glow animates the frame's own materials
    /// </summary>
    public void SetColorDynamic() {
        colorDynamic.Mats.Clear();
        for (int i = 0; i < frameRenderers.Length; i++) {
            colorDynamic.Mats.Add(frameRenderers[i].material);
        }
        colorDynamic.CurrentStateIndex = 0;
    }

    public void SetCarRollorType(RollerWidthSetUp _width, RollerPosSetUp _pos) {
        rollerWidth = _width;
        rollerPos = _pos;
        EnableCarRollorType();
    }

    public void EnableCarRollorType() {
        for (int i = 0; i < rollerWidthObjs.Length; i++) {
            rollerWidthObjs[i].SetActive(i == (int)rollerWidth);
        }
        for (int i = 0; i < rollerPosObjs.Length; i++) {
            rollerPosObjs[i].SetActive(i == (int)rollerPos);
        }
    }

    public void DisableCarRollorType() {
        for (int i = 0; i < rollerWidthObjs.Length; i++) {
            rollerWidthObjs[i].SetActive(false);
        }
        for (int i = 0; i < rollerPosObjs.Length; i++) {
            rollerPosObjs[i].SetActive(false);
        }
    }
}
