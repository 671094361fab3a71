/*
 * Previews one part in its own scene with a dedicated camera. SetPart mounts a resource, resets
 * the part and the camera root, and places the camera at a per-type point. ShowPart activates
 * both, pops the part in, and can start an endless orbit of the camera root. HideParts deactivates
 * both, unmounts the part and stops the orbit. The static methods go through the singleton
 * instance, so Awake must have run first.
 */
using UnityEngine;

using Twitchy;

public class PartDisplay : TwitchySingleton<PartDisplay>
{
    [SerializeField]
    private Parts targetPart;
    [SerializeField]
    private Camera targetCam; 
    [SerializeField]
    private Transform targetCamTransform;
    [SerializeField]
    private Transform targetCamRootTransform;
    /// <summary>
    /// Indexed by (int)PartsType, so it needs one entry per type, in enum order.
    /// </summary>
    [SerializeField]
    private Transform[] partCamPoints;

    private bool rotate = true;
    public bool Rotate 
    {
        get { return rotate; }
        set { rotate = value; }
    }

    void Awake()
    {
        EstablishTwitchySingleton(this);
    }

    public static void SetPart(PartsType type, 
                               Parts3DRes res, bool rot, 
                               Vector3 addAngle = default(Vector3),
                               float fieldOfView = 60)
    {   
        instance.targetPart.Mount(res);     
        // Zero scale keeps the part invisible until ShowPart scales it from zero to one.
        instance.targetPart.CacheTransform.localScale = Vector3.zero;
        instance.targetPart.CacheTransform.position = Vector3.zero;
        instance.targetPart.CacheTransform.eulerAngles = Vector3.zero;
        instance.targetCamRootTransform.eulerAngles = Vector3.zero;

        instance.targetCamTransform.position = instance.partCamPoints[(int)type].position;
        // addAngle offsets the point's rotation; the default adds nothing.
        instance.targetCamTransform.eulerAngles = instance.partCamPoints[(int)type].eulerAngles + addAngle;

        instance.targetCam.fieldOfView = fieldOfView;
        instance.rotate = rot;

        // Except for gearsets, the part is shifted by its negated mesh bounds centre, which brings
        // that centre to the origin.
        if (type != PartsType.gearset)
        {
            instance.targetPart.CacheTransform.position = instance.targetPart.PartsMesh.bounds.center * -1;
        }

        //Set top cap
        if (type == PartsType.chassis)
        {
            ((ChassisParts)instance.targetPart).SetTopVisible(true);
        }
        else
        {
            ((ChassisParts)instance.targetPart).SetTopVisible(false);
        }
    }

    public static void ShowPart(System.Action callback = null)
    {
        instance.targetPart.gameObject.SetActive(true);
        instance.targetCam.gameObject.SetActive(true);
        
        // Bobs the part 0.2 units in 0.15 seconds, ping-ponging with a repeat count of 2.
        TweenBridge.moveLocalY(instance.targetPart.gameObject, 0.2f, 0.15f).setLoopPingPong().setRepeat(2);

        TweenBridge.scale(instance.targetPart.gameObject, Vector3.one, 0.3f).setFrom(Vector3.zero).setOnComplete(()=>{
            if (instance.rotate)
            {
                // Turns the camera root 360 degrees every 10 seconds, with repeat count -1;
                // HideParts cancels tweens on this object.
                TweenBridge.rotateAround(instance.targetCamRootTransform.gameObject, Vector3.up, 360, 10f).setRepeat(-1);
            }
            
            if (callback != null)
            {
                callback();
            }
        });
    }

    public static void HideParts()
    {
        instance.targetPart.gameObject.SetActive(false);
        instance.targetCam.gameObject.SetActive(false);

        instance.targetPart.Unmount(null);

        TweenBridge.cancel(instance.targetCamRootTransform.gameObject);
        // Only the root's position is reset here; SetPart resets its rotation.
        instance.targetCamRootTransform.position = Vector3.zero;
    }

    public Transform GetPartsCameraPoint(PartsType _id)
    {
        // Same lookup SetPart uses, so _id must index within partCamPoints.
        return partCamPoints[(int)_id];
    }
}
