/*
 * Builds a car from a serialized array of Parts components indexed by PartsID, with a parallel
 * flag array recording which slots hold a real part. SetParts applies a part's data, checks it
 * against the current chassis, mounts it, re-places rollers on their stays or the chassis, then
 * unmounts whatever the new chassis cannot carry. UnmountParts swaps parts for the dummy material
 * and cascades to dependent slots. Awake wires every part's mount and unmount callbacks to retain
 * and release mesh and material names in ResourcesManager, so swaps have to go through Parts.Mount
 * and Parts.Unmount. The class also scales the car, spins tires and rollers, hides the engine
 * under a body and highlights selected ranges of parts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ModelCar : MonoBehaviour {

    /// <summary>
    /// Raised at the end of OnDestroy, after every part has been unmounted.
    /// </summary>
    public Action onDestroy;
    /// <summary>
    /// Raised once per UnmountParts call, after that call's cascades, so unmounting the chassis
    /// reports motor, then gearset, then chassis.
    /// </summary>
    public Action<EditablePartTypeEnum> onPartsUnmounted;
    
    /// <summary>
    /// Multicast delegate filled in SetPartsAnimation; RollingTire and RollingRoller pass one value
    /// to every part subscribed here.
    /// </summary>
    Action<float> tireRollingAction;
    Action<float> rollerRollingAction;

    /// <summary>
    /// Layer given to parts outside the selected range by SelectPart, and to all parts by
    /// DeselectParts.
    /// </summary>
    [SerializeField] private int unselectLayer = 9;
    /// <summary>
    /// Layer given to parts inside the range passed to SelectPart.
    /// </summary>
    [SerializeField] private int defaultLayer;
    /// <summary>
    /// Lifted by carScale * pivotHeight and scaled by carScale; see ScaleCar and SetCarPivot.
    /// </summary>
    [SerializeField] private Transform carPivot;
    [SerializeField] private Transform frontShaftTrans;
    [SerializeField] private Transform rearShaftTrans;
    /// <summary>
    /// Indexed by (int)PartsID and set true only by a successful SetParts or by SetBattery.
    /// Compatibility checks, roller placement and engine hiding read these flags rather than the
    /// parts' own dummy flags.
    /// </summary>
    [SerializeField] bool[] partsMounted= new bool[23];
    
    /// <summary>
    /// Replaces the resource's material and color in SetParts when shadowCar is true.
    /// </summary>
    [SerializeField] Material shadowCarMaterial;
    /// <summary>
    /// Template that Parts.Unmount copies into a new Material for each slot emptied by UnmountParts
    /// or Reset.
    /// </summary>
    [SerializeField] Material dummyMaterial;
    /// <summary>
    /// Material applied to unfocused parts.
    /// </summary>
    [SerializeField] Material unselect;
    /// <summary>
    /// Index (int)id must hold the part for that id, and slots such as Chassis, Motor, Gearset, the
    /// stays, wheels, tires and rollers must hold the matching subclass, because the code casts
    /// them with as and uses the result directly.
    /// </summary>
    [SerializeField] Parts[] carParts;
    [SerializeField] Transform shadow;
    [SerializeField] Trail trail;

    public string carName = string.Empty;
    public bool shadowCar;
    
    /// <summary>
    /// The pivot's local height is carScale * pivotHeight; for example scale 0.8 with height 0.08
    /// lifts it by 0.064.
    /// </summary>
    float carScale = 1f;
    float pivotHeight = 0.1f;
    
    /// <summary>
    /// Filled by CacheTransform on first access.
    /// </summary>
    Transform _cacheTransform;

    public Trail Trail {
        get { return trail; }
    }

    /// <summary>
    /// Reapplies both the pivot scale and the pivot lift, so the lift grows with the car: scale 2
    /// with the default height 0.1 gives a local y of 0.2.
    /// </summary>
    public void ScaleCar(float scale) {
        carScale = scale;
        carPivot.localPosition = Vector3.up * carScale * pivotHeight ;
        carPivot.localScale = Vector3.one * carScale;
    }

    /// <summary>
    /// Keeps the current carScale, so ScaleCar and SetCarPivot can be called in either order and
    /// the pivot still ends at carScale * pivotHeight.
    /// </summary>
    public void SetCarPivot(float height) {
        pivotHeight = height;
        carPivot.localPosition = Vector3.up * carScale * pivotHeight;
    }

    public void SetShadowActive(bool isActive) {
    }

    /// <summary>
    /// Called once from Awake; each += adds another subscription, so a second call would make every
    /// part rotate twice per invoke. Tires and wheels feed the tire delegate, the six rollers the
    /// roller delegate.
    /// </summary>
    private void SetPartsAnimation() {
        tireRollingAction += carParts[(int)PartsID.BLTire].Animate;
        tireRollingAction += carParts[(int)PartsID.BRTire].Animate;
        tireRollingAction += carParts[(int)PartsID.FLTire].Animate;
        tireRollingAction += carParts[(int)PartsID.FRTire].Animate;
        tireRollingAction += carParts[(int)PartsID.BLWheel].Animate;
        tireRollingAction += carParts[(int)PartsID.BRWheel].Animate;
        tireRollingAction += carParts[(int)PartsID.FLWheel].Animate;
        tireRollingAction += carParts[(int)PartsID.FRWheel].Animate;
        
        rollerRollingAction += carParts[(int)PartsID.FLRoller].Animate;
        rollerRollingAction += carParts[(int)PartsID.FRRoller].Animate;
        rollerRollingAction += carParts[(int)PartsID.MLRoller].Animate;
        rollerRollingAction += carParts[(int)PartsID.MRRoller].Animate;
        rollerRollingAction += carParts[(int)PartsID.RLRoller].Animate;
        rollerRollingAction += carParts[(int)PartsID.RRRoller].Animate;
    }

    /// <summary>
    /// Passes the same value to all four tires and four wheels; each part's Animate picks its own
    /// axis and direction.
    /// </summary>
    public void RollingTire(float val) {
        tireRollingAction.Invoke(val);
    }

    /// <summary>
    /// Passes the same value to all six rollers.
    /// </summary>
    public void RollingRoller(float val) {
        rollerRollingAction.Invoke(val);
    }
    
    /// <summary>
    /// Reads the flag array, not the part, so a part unmounted directly through Parts.Unmount, as
    /// in OnDestroy, keeps its last flag.
    /// </summary>
    public bool IsPartsMounted(PartsID id) {
        return partsMounted[(int)id];
    }

    /// <summary>
    /// Caches the component's own transform after the first read.
    /// </summary>
    public Transform CacheTransform {
        get {
            if(_cacheTransform == null)
                _cacheTransform = transform;
            return _cacheTransform;
        }
    }
    
    /// <summary>
    /// Uses = rather than +=, so any handler already on a part's callbacks is replaced.
    /// </summary>
    void Awake() {
        foreach (var part in carParts) {
            part.onMounted = HandleOnPartsMounted;
            part.onUnmounted = HandleOnPartsUnmounted;
        }
        SetPartsAnimation();
    }

    /// <summary>
    /// Unmounts without a dummy material so each part's mesh and material names are released
    /// through the callbacks before the destroy listeners run.
    /// </summary>
    void OnDestroy() {
        foreach (var part in carParts) {
            part.Unmount();
        }
        if (onDestroy != null) {
            onDestroy.Invoke();
        }
    }

    /// <summary>
    /// Retains the names of the mesh and material the part now holds; either name is null when the
    /// part has none.
    /// </summary>
    void HandleOnPartsMounted(PartsID id) {
        ResourcesManager.RetainMesh(GetPartsMeshName(id));
        ResourcesManager.RetainMaterial(GetPartsMaterialName(id));
    }

    /// <summary>
    /// Parts raises this before clearing its mesh, so these are the names of the outgoing
    /// resources.
    /// </summary>
    void HandleOnPartsUnmounted(PartsID id) {
        ResourcesManager.ReleaseMesh(GetPartsMeshName(id));
        ResourcesManager.ReleaseMaterial(GetPartsMaterialName(id));
    }

    //마운트된 모든 파츠를 파괴
    public void Reset() {
        // Walks the flag array's full length, unmounting each slot with the dummy material and
        // clearing its flag; unlike UnmountParts it neither cascades nor raises onPartsUnmounted.
        for(int i = 0; i < partsMounted.Length; i++) {
            GetPart((PartsID)i).Unmount(dummyMaterial);
            partsMounted[i] = false;
        }
    }
    
    /// <summary>
    /// Plain array index with no range or null check.
    /// </summary>
    public Parts GetPart(PartsID id) {
        return carParts[(int)id];
    }

    /// <summary>
    /// Returns null for a part without a mesh, and the handlers pass that on to ResourcesManager.
    /// </summary>
    string GetPartsMeshName(PartsID id) {
        if(GetPart(id).PartsMesh != null) {
            return GetPart(id).PartsMesh.name;
        }
        return null;
    }

    public string GetPartsMaterialName(PartsID id) {
        if(GetPart(id).PartsMaterial != null) {
            return GetPart(id).PartsMaterial.name;
        }
        return null;
    }

    /// <summary>
    /// Rules per editable type: motor and gearset need a real chassis whose DoubleShaft matches the
    /// part currently in their slot; the rear stay needs a real chassis with RearBumper; mid
    /// rollers need a mounted mid stay; rear rollers need a RearBumper or a mounted rear stay;
    /// every other type is allowed. For example a chassis with DoubleShaft false and a motor with
    /// DoubleShaft true returns false for motor.
    /// </summary>
    public bool CheckIfPartsCanMount(EditablePartTypeEnum mountType) {
        if(mountType == EditablePartTypeEnum.motor) {
            return GetPart(PartsID.Chassis).IsDummy == false 
                && (GetPart(PartsID.Chassis) as ChassisParts).DoubleShaft == (GetPart(PartsID.Motor) as MotorParts).DoubleShaft;
        } else if(mountType == EditablePartTypeEnum.gearset) {
            return GetPart(PartsID.Chassis).IsDummy == false 
                && (GetPart(PartsID.Chassis) as ChassisParts).DoubleShaft == (GetPart(PartsID.Gearset) as GearsetParts).DoubleShaft;
        } else if(mountType == EditablePartTypeEnum.rearstay) {
            return GetPart(PartsID.Chassis).IsDummy == false && (GetPart(PartsID.Chassis) as ChassisParts).RearBumper;
        } else if(mountType == EditablePartTypeEnum.midroller) {
            return partsMounted[(int)PartsID.MidStay];
        } else if(mountType == EditablePartTypeEnum.rearroller) {
            return (GetPart(PartsID.Chassis) as ChassisParts).RearBumper || partsMounted[(int)PartsID.RearStay];
        }
        return true;
    }

    /// <summary>
    /// Same rules per slot, used by SetParts; since SetParts applies the incoming data first, Motor
    /// and Gearset are checked against the new part's DoubleShaft. Left and right rollers share one
    /// rule, and any other id, Chassis included, is allowed.
    /// </summary>
    bool CheckIfPartsCanMount(PartsID pId) {
        if(pId == PartsID.Motor) {
            return GetPart(PartsID.Chassis).IsDummy == false 
                && (GetPart(PartsID.Chassis) as ChassisParts).DoubleShaft == (GetPart(PartsID.Motor) as MotorParts).DoubleShaft;
        } else if(pId == PartsID.Gearset) {
            return GetPart(PartsID.Chassis).IsDummy == false 
                && (GetPart(PartsID.Chassis) as ChassisParts).DoubleShaft == (GetPart(PartsID.Gearset) as GearsetParts).DoubleShaft;
        } else if(pId == PartsID.RearStay) {
            return GetPart(PartsID.Chassis).IsDummy == false && (GetPart(PartsID.Chassis) as ChassisParts).RearBumper;
        } else if(pId == PartsID.MLRoller || pId == PartsID.MRRoller) {
            return partsMounted[(int)PartsID.MidStay];
        } else if(pId == PartsID.RLRoller || pId == PartsID.RRRoller) {
            return (GetPart(PartsID.Chassis) as ChassisParts).RearBumper || partsMounted[(int)PartsID.RearStay];
        }
        return true;
    }

    /// <summary>
    /// Acts only when the chassis changed; for any other id it does nothing. It drops the rear stay
    /// when the chassis has no rear bumper and the motor or gearset whose DoubleShaft differs from
    /// the chassis; a dummy chassis drops all three.
    /// </summary>
    void UnmountUnableParts(PartsID id) {
        if(id == PartsID.Chassis) {
            var chassisParts = (GetPart(PartsID.Chassis) as ChassisParts);
            
            if(chassisParts.RearBumper == false || chassisParts.IsDummy) {
                UnmountParts(EditablePartTypeEnum.rearstay);
            }

            var motorParts = (GetPart(PartsID.Motor) as MotorParts);
            if(motorParts.DoubleShaft != chassisParts.DoubleShaft || chassisParts.IsDummy) {
                UnmountParts(EditablePartTypeEnum.motor);
            }
            
            var gearsetParts = (GetPart(PartsID.Gearset) as GearsetParts);
            if(gearsetParts.DoubleShaft != chassisParts.DoubleShaft || chassisParts.IsDummy) {
                UnmountParts(EditablePartTypeEnum.gearset);
            }
        }
    }

    /// <summary>
    /// Static map from an editable type to the types that depend on it: chassis gives motor and
    /// gearset, midstay gives midroller, every other type an empty list. A new list is built on
    /// each call.
    /// </summary>
    public static List<EditablePartTypeEnum> GetLinkedPartsType(EditablePartTypeEnum targetType) {
        List<EditablePartTypeEnum> result = new List<EditablePartTypeEnum>();
        switch(targetType) {
            case EditablePartTypeEnum.body: {
                break;
            }
            case EditablePartTypeEnum.chassis: {
                result.Add(EditablePartTypeEnum.motor);
                result.Add(EditablePartTypeEnum.gearset);
                break;
            }
            case EditablePartTypeEnum.motor: {
                break;
            }
            case EditablePartTypeEnum.gearset: {
                break;
            }
            case EditablePartTypeEnum.wheel: {
                break;
            }
            case EditablePartTypeEnum.tire: {
                break;
            }
            case EditablePartTypeEnum.midstay: {
                result.Add(EditablePartTypeEnum.midroller);
                break;
            }
            case EditablePartTypeEnum.frontstay: {
                break;
            }
            case EditablePartTypeEnum.rearstay: {
                break;
            }
            case EditablePartTypeEnum.frontroller: {
                break;
            }
            case EditablePartTypeEnum.midroller: {
                break;
            }
            case EditablePartTypeEnum.rearroller: {
                break;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Empties the slots of one editable type with the dummy material and clears their flags,
    /// follows dependencies by recursion, then raises onPartsUnmounted for this type.
    /// </summary>
    public void UnmountParts(EditablePartTypeEnum mountType) {
        switch(mountType) {
            case EditablePartTypeEnum.body: {
                var parts = GetPart(PartsID.Body);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.Body] = false;
                break;
            }
            case EditablePartTypeEnum.chassis: {
                var parts = (GetPart(PartsID.Chassis) as ChassisParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.Chassis] = false;
                // Motor and gearset need a real chassis, so they go with it; the rear stay is left
                // in place here.
                UnmountParts(EditablePartTypeEnum.motor);
                UnmountParts(EditablePartTypeEnum.gearset);
                break;
            }
            case EditablePartTypeEnum.motor: {
                var parts = (GetPart(PartsID.Motor) as MotorParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.Motor] = false;
                break;
            }
            case EditablePartTypeEnum.gearset: {
                var parts = (GetPart(PartsID.Gearset) as GearsetParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.Gearset] = false;
                break;
            }
            case EditablePartTypeEnum.wheel: {
                var parts = (GetPart(PartsID.FLWheel) as WheelParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.FLWheel] = false;
                
                parts = (GetPart(PartsID.FRWheel) as WheelParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.FRWheel] = false;
                
                parts = (GetPart(PartsID.BLWheel) as WheelParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.BLWheel] = false;
                
                parts = (GetPart(PartsID.BRWheel) as WheelParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.BRWheel] = false;
                break;
            }
            case EditablePartTypeEnum.tire: {
                var parts = (GetPart(PartsID.FLTire) as TireParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.FLTire] = false;
                
                parts = (GetPart(PartsID.FRTire) as TireParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.FRTire] = false;
                
                parts = (GetPart(PartsID.BLTire) as TireParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.BLTire] = false;
                
                parts = (GetPart(PartsID.BRTire) as TireParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.BRTire] = false;
                break;
            }
            case EditablePartTypeEnum.frontstay: {
                var parts = (GetPart(PartsID.FrontStay) as StayParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.FrontStay] = false;
                // With the front stay flag now false, UpdatePartsPos puts the front rollers on the
                // chassis reference points.
                UpdateConnectedPartsTrans(PartsID.FrontStay);
                break;
            }
            case EditablePartTypeEnum.midstay: {
                var parts = (GetPart(PartsID.MidStay) as StayParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.MidStay] = false;
                // Mid rollers need a mounted mid stay, so they are removed with it.
                UnmountParts(EditablePartTypeEnum.midroller);
                break;
            }
            case EditablePartTypeEnum.rearstay: {
                var parts = (GetPart(PartsID.RearStay) as StayParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.RearStay] = false;
                var cp = (GetPart(PartsID.Chassis) as ChassisParts);
                // A rear bumper can carry the rear rollers, so they move back to chassis reference
                // points; without one they are removed.
                if(cp.RearBumper) {
                    UpdateConnectedPartsTrans(PartsID.RearStay);
                } else {
                    UnmountParts(EditablePartTypeEnum.rearroller);
                }
                break;
            }
            case EditablePartTypeEnum.frontroller: {
                var parts = (GetPart(PartsID.FLRoller) as RollerParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.FLRoller] = false;
                
                parts = (GetPart(PartsID.FRRoller) as RollerParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.FRRoller] = false;
                break;
            }
            case EditablePartTypeEnum.midroller: {
                var parts = (GetPart(PartsID.MLRoller) as RollerParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.MLRoller] = false;
                
                parts = (GetPart(PartsID.MRRoller) as RollerParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.MRRoller] = false;
                break;
            }
            case EditablePartTypeEnum.rearroller: {
                var parts = (GetPart(PartsID.RLRoller) as RollerParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.RLRoller] = false;
                
                parts = (GetPart(PartsID.RRRoller) as RollerParts);
                parts.Unmount(dummyMaterial);
                partsMounted[(int)PartsID.RRRoller] = false;
                break;
            }
        }

        // Raised after the nested calls, so listeners receive dependent types before this one.
        if(onPartsUnmounted != null) {
            onPartsUnmounted.Invoke(mountType);
        }
    }

    /// <summary>
    /// A chassis change re-places every slot against the chassis references; a stay change
    /// re-places only its two rollers. Any other id moves nothing.
    /// </summary>
    void UpdateConnectedPartsTrans(PartsID targetId) {
        if(targetId == PartsID.Chassis) {
            for(int i = 0; i < carParts.Length; i++) {
                UpdatePartsPos((PartsID)i);
            }
        } else if(targetId == PartsID.FrontStay) {
            UpdatePartsPos(PartsID.FLRoller);
            UpdatePartsPos(PartsID.FRRoller);
        } else if(targetId == PartsID.RearStay) {
            UpdatePartsPos(PartsID.RLRoller);
            UpdatePartsPos(PartsID.RRRoller);
        } else if(targetId == PartsID.MidStay) {
            UpdatePartsPos(PartsID.MLRoller);
            UpdatePartsPos(PartsID.MRRoller);
        } else if(targetId == PartsID.FLWheel) {
        }
    }

    /// <summary>
    /// A roller sits on its stay while that stay's flag is set: left rollers use the stay's
    /// reference index 0, right rollers index 1, added to the stay's own local position and Euler
    /// angles. For example a stay at (0, 0, 1) with RefPosAry[0] = (0.1, 0, 0) puts its left roller
    /// at (0.1, 0, 1). Rotations are summed per Euler axis.
    /// </summary>
    void UpdatePartsPos(PartsID id) {
        if(id == PartsID.FLRoller) {
            if(IsPartsMounted(PartsID.FrontStay)) {
                var iconSp = GetPart(PartsID.FrontStay);
                GetPart(id).CacheTransform.localPosition = iconSp.RefPosAry[0] + iconSp.CacheTransform.localPosition;
                GetPart(id).CacheTransform.localEulerAngles = iconSp.RefRotAry[0] + iconSp.CacheTransform.localEulerAngles;
                return;
            }
        } else if(id == PartsID.FRRoller) {
            if(IsPartsMounted(PartsID.FrontStay)) {
                var iconSp = GetPart(PartsID.FrontStay);
                GetPart(id).CacheTransform.localPosition = iconSp.RefPosAry[1] + iconSp.CacheTransform.localPosition;
                GetPart(id).CacheTransform.localEulerAngles = iconSp.RefRotAry[1] + iconSp.CacheTransform.localEulerAngles;
                return;
            }
        } else if(id == PartsID.MLRoller) {
            if(IsPartsMounted(PartsID.MidStay)) {
                var iconSp = GetPart(PartsID.MidStay);
                GetPart(id).CacheTransform.localPosition = iconSp.RefPosAry[0] + iconSp.CacheTransform.localPosition;
                GetPart(id).CacheTransform.localEulerAngles = iconSp.RefRotAry[0] + iconSp.CacheTransform.localEulerAngles;
                return;
            }
        } else if(id == PartsID.MRRoller) {
            if(IsPartsMounted(PartsID.MidStay)) {
                var iconSp = GetPart(PartsID.MidStay);
                GetPart(id).CacheTransform.localPosition = iconSp.RefPosAry[1] + iconSp.CacheTransform.localPosition;
                GetPart(id).CacheTransform.localEulerAngles = iconSp.RefRotAry[1] + iconSp.CacheTransform.localEulerAngles;
                return;
            }
        } else if(id == PartsID.RLRoller) {
            if(IsPartsMounted(PartsID.RearStay)) {
                var iconSp = GetPart(PartsID.RearStay);
                GetPart(id).CacheTransform.localPosition = iconSp.RefPosAry[0] + iconSp.CacheTransform.localPosition;
                GetPart(id).CacheTransform.localEulerAngles = iconSp.RefRotAry[0] + iconSp.CacheTransform.localEulerAngles;
                return;
            }
        } else if(id == PartsID.RRRoller) {
            if(IsPartsMounted(PartsID.RearStay)) {
                var iconSp = GetPart(PartsID.RearStay);
                GetPart(id).CacheTransform.localPosition = iconSp.RefPosAry[1] + iconSp.CacheTransform.localPosition;
                GetPart(id).CacheTransform.localEulerAngles = iconSp.RefRotAry[1] + iconSp.CacheTransform.localEulerAngles;
                return;
            }
        }

        // 연결되는 파츠중에 하나라도 빠져있으면, 섀시 위치 기준으로 위치
        var chassisParts = GetPart(PartsID.Chassis);
        // Chassis reference arrays are read at (int)id, so they need an entry for every PartsID
        // that reaches this point.
        GetPart(id).CacheTransform.localPosition = chassisParts.RefPosAry[(int)id];
        GetPart(id).CacheTransform.localEulerAngles = chassisParts.RefRotAry[(int)id];
    }

    /// <summary>
    /// Marks the slot mounted and mounts directly, skipping data, compatibility checks, the shadow
    /// material and repositioning; SetParts returns early for battery ids, so this is their only
    /// way in.
    /// </summary>
    public void SetBattery(PartsID id, Parts3DRes res) {
        partsMounted[(int)id] = true;
        var targetPart = GetPart(id);
        targetPart.Type = PartsType.battery;
        targetPart.Mount(res);
    }

    public void SetParts(PartsType type, PartsID id, Parts3DRes res, Dictionary<string, object> data) {
        if(id == PartsID.LBattery || id == PartsID.RBattery) return;
        
        // Cleared first so a rejected part leaves its slot reported as empty.
        partsMounted[(int)id] = false;

        var targetPart = GetPart(id);

        // Applied before the check so fields such as a motor's DoubleShaft come from the incoming
        // part.
        if(data != null) targetPart.SetData(data);

        // A rejected part is never mounted, so the slot keeps whatever mesh and material it had.
        if(CheckIfPartsCanMount(id) == false) {
            UnmountUnableParts(id);
            return;
        }

        partsMounted[(int)id] = true;
        targetPart.Type = type;
        targetPart.ID = id;
        // Swaps in the shadow material and its color for a shadow car.
        if (shadowCar) {
            res.mat = shadowCarMaterial;
            res.color = shadowCarMaterial.color;
        }
        targetPart.Mount(res);
        // Mount has just replaced this part's reference arrays, so a new chassis re-places every
        // slot against them.
        UpdateConnectedPartsTrans(id);
        // Runs after mounting so the chassis checks see the new chassis.
        UnmountUnableParts(id);

        // A newly mounted motor is hidden again if a body covers it.
        if(type == PartsType.motor) HideEngine();
    }

    /// <summary>
    /// The Body slot must hold a BodyParts for this and the next two setters.
    /// </summary>
    public void SetSticker(Texture tex) {
        (GetPart(PartsID.Body) as BodyParts).ChangeSticker(tex);
    }

    public void SetBodyColor(Color32 color) {
        (GetPart(PartsID.Body) as BodyParts).ChangeColor(color);
    }

    public void SetEmblem(Material iconMat) {
        (GetPart(PartsID.Body) as BodyParts).SetGuildIcon(iconMat);
    }

    /// <summary>
    /// With a body mounted, hides the chassis top and any mounted motor and gearset; without a body
    /// it shows all three.
    /// </summary>
    public void HideEngine() {
        if(IsPartsMounted(PartsID.Body)) {
            (GetPart(PartsID.Chassis) as ChassisParts).SetTopVisible(false);
            if(IsPartsMounted(PartsID.Motor)) GetPart(PartsID.Motor).gameObject.SetActive(false);
            if(IsPartsMounted(PartsID.Gearset)) GetPart(PartsID.Gearset).gameObject.SetActive(false);
        }  else {
            ShowEngine();
        }
    }

    /// <summary>
    /// Shows the chassis top, motor and gearset regardless of their flags.
    /// </summary>
    public void ShowEngine() {
        (GetPart(PartsID.Chassis) as ChassisParts).SetTopVisible(true);
        GetPart(PartsID.Motor).gameObject.SetActive(true);
        GetPart(PartsID.Gearset).gameObject.SetActive(true);
    }

    /// <summary>
    /// Focuses the inclusive range between the two ids' integer values and unfocuses the rest, so 2
    /// to 4 focuses slots 2, 3 and 4 and a reversed range focuses none. Focus activates a part
    /// after storing its state, so parts hidden by HideEngine appear while selected.
    /// </summary>
    public void SelectPart(PartsID fromID, PartsID toID) {
        int from = (int)fromID;
        int to = (int)toID;
        
        for(int i = 0; i < carParts.Length; i++) {
            if(i >= from && i <= to) {
                carParts[i].Focus(defaultLayer);
            } else {
                carParts[i].UnFocus(unselectLayer, unselect);
            }
        }
    }

    /// <summary>
    /// UnFocus restores the active state stored at Focus, then HideEngine reapplies hiding for the
    /// current body.
    /// </summary>
    public void DeselectParts() {
        for(int i = 0; i < carParts.Length; i++) {
            carParts[i].UnFocus(unselectLayer, unselect);
        }
        HideEngine();
    }
}
