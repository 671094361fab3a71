/*
 * Holds one car's race entry: owner, identity, flags, equipped parts by slot, and powerups. From
 * the parts it derives roller width, position and height classes, and whether the car can race.
 * Most methods treat a missing key and a null part alike as an empty slot. GetRollerPosSetUp is
 * the exception and checks keys only. Derivations read roller size or roller type and add the
 * matching stay's size or height. ToCarDictionary flattens the car into a string map of id, name
 * and one part id per filled slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RaceCarData
{
	public string ownerId;
	public string ownerName;
    public string id;
	public String Name;
	public bool shadow;
    public bool real = true;

    /// <summary>
    /// Must be non-null for every method here. Parts are cast by slot, to RollerData, StayData or
    /// RearStayData.
    /// </summary>
    public Dictionary<EditablePartTypeEnum, PartsData> partsDict; 
    public HashSet<PowerupsTypeEnum> powerups;

    /// <summary>
    /// A null or empty id or name becomes an empty string. Each non-null part adds an entry keyed
    /// by its slot's name, holding that part's id.
    /// </summary>
    public Dictionary<string, string> ToCarDictionary()
    {
        Dictionary<string, string> ReturnDict = new Dictionary<string, string>();

        if (Util.IsNullOrEmpty(id))
        {
            ReturnDict["id"] = string.Empty;
        }
        else
        {
            ReturnDict["id"] = id;
        }

        if (Util.IsNullOrEmpty(Name))
        {
            ReturnDict["name"] = string.Empty;
        }
        else
        {
            ReturnDict["name"] = Name;
        }

        foreach (KeyValuePair<EditablePartTypeEnum, PartsData> item in partsDict)
        {
            if (item.Value != null)
            {
                ReturnDict[Util.GetName(item.Key)] = item.Value.id;
            }
        }  

        return ReturnDict;
    }

    //===========================
    // Car property related
    public RollerWidthSetUp GetRollerWidthSetUp()
    {
        //================
        // Check front and rear roller sizes
        int frontRolersLen = 0;
        // Each position's length starts at 0 for an empty slot, takes the roller's size as an int,
        // then adds the stay's size for the same position.
        if (partsDict.ContainsKey(EditablePartTypeEnum.frontroller) && partsDict[EditablePartTypeEnum.frontroller] != null)
        {
            frontRolersLen = (int)((RollerData)partsDict[EditablePartTypeEnum.frontroller]).size;
        }

        int midRollersLen = 0;
        if (partsDict.ContainsKey(EditablePartTypeEnum.midroller) && partsDict[EditablePartTypeEnum.midroller] != null)
        {
            midRollersLen = (int)((RollerData)partsDict[EditablePartTypeEnum.midroller]).size;
        }

        int rearRollersLen = 0;
        if (partsDict.ContainsKey(EditablePartTypeEnum.rearroller) && partsDict[EditablePartTypeEnum.rearroller] != null)
        {
            rearRollersLen = (int)((RollerData)partsDict[EditablePartTypeEnum.rearroller]).size;
        }

        //================
        // Check front and rear stays sizes
        if (partsDict.ContainsKey(EditablePartTypeEnum.frontstay) && partsDict[EditablePartTypeEnum.frontstay] != null)
        {
            frontRolersLen += (int)((StayData)partsDict[EditablePartTypeEnum.frontstay]).size;
        }

        if (partsDict.ContainsKey(EditablePartTypeEnum.midstay) && partsDict[EditablePartTypeEnum.midstay] != null)
        {
            midRollersLen += (int)((StayData)partsDict[EditablePartTypeEnum.midstay]).size;
        }

        if (partsDict.ContainsKey(EditablePartTypeEnum.rearstay) && partsDict[EditablePartTypeEnum.rearstay] != null)
        {
            rearRollersLen += (int)((StayData)partsDict[EditablePartTypeEnum.rearstay]).size;
        }

        //================
        // Addup front and rear sizes

        int support = frontRolersLen - Mathf.Max(midRollersLen, rearRollersLen);
        // support is front minus the larger of mid and rear. Front 2, rear 3 gives -1, so Stable.
        // Front 3, mid 3 gives 0 and front > 2, so Wide. Front 2, mid 2 gives Narrow. Front 4,
        // rear 2 gives 2, so Corner.
        if (support < 0)
        {
            return RollerWidthSetUp.Stable;
        }

        if (support == 0)
        {
            if(frontRolersLen > 2)
            {
                return RollerWidthSetUp.Wide;
            }

            return RollerWidthSetUp.Narrow;
        }

        return RollerWidthSetUp.Corner;
    }

    public RollerPosSetUp GetRollerPosSetUp()
    {
        // Only key presence counts, so a slot holding null still selects a setup. Mid and rear
        // give ALL, mid alone gives Side, rear alone gives Rear, neither gives Unable.
        if (partsDict.ContainsKey(EditablePartTypeEnum.midroller))
        {
            if (partsDict.ContainsKey(EditablePartTypeEnum.rearroller))
            {
                return RollerPosSetUp.ALL;
            }

            return RollerPosSetUp.Side;
        }
        else if (partsDict.ContainsKey(EditablePartTypeEnum.rearroller))
        {
            return RollerPosSetUp.Rear;
        }

        return RollerPosSetUp.Unable;
    }

    public RollerHeight GetRollerHeightSetUp()
    {
        // -1 marks an empty slot; otherwise the value is the roller type as an int.
        int frontRollerHieght = -1;
        if (partsDict.ContainsKey(EditablePartTypeEnum.frontroller) && partsDict[EditablePartTypeEnum.frontroller] != null)
        {
            frontRollerHieght = (int)((RollerData)partsDict[EditablePartTypeEnum.frontroller]).rollerType;
        }

        int midRollerHieght = -1;
        if (partsDict.ContainsKey(EditablePartTypeEnum.midroller) && partsDict[EditablePartTypeEnum.midroller] != null)
        {
            midRollerHieght = (int)((RollerData)partsDict[EditablePartTypeEnum.midroller]).rollerType;
        }

        int rearRollerHieght = -1;
        if (partsDict.ContainsKey(EditablePartTypeEnum.rearroller) && partsDict[EditablePartTypeEnum.rearroller] != null)
        {
            rearRollerHieght = (int)((RollerData)partsDict[EditablePartTypeEnum.rearroller]).rollerType;
        }

        // With neither a mid nor a rear roller the result is UNABLE, whatever the front roller is.
        if (midRollerHieght < 0 && rearRollerHieght < 0)
        {
            return RollerHeight.UNABLE;
        }

        if (partsDict.ContainsKey(EditablePartTypeEnum.rearstay) && partsDict[EditablePartTypeEnum.rearstay] != null)
        {
            // The rear stay shifts the rear value by its rollerHeight minus 2: type 1 with
            // rollerHeight 4 gives 3. This applies even when the rear value is still -1.
            rearRollerHieght += (int)((RearStayData)partsDict[EditablePartTypeEnum.rearstay]).rollerHeight - 2;
        }

        // The highest of the three decides: below 3 is LOW, 3 is MIDDLE, above 3 is HIGH.
        int height = Mathf.Max(new int[] { midRollerHieght, rearRollerHieght, frontRollerHieght });

        if (height < 3)
        {
            return RollerHeight.LOW;
        }

        if (height == 3)
        {
            return RollerHeight.MIDDLE;
        }

        return RollerHeight.HIGH;
    }

    public bool CheckIsCarRaceable()
    {
        // && binds tighter than ||, so the last two tests form one group. The car needs body,
        // chassis, motor, gearset, wheel, tire and a front roller, plus at least one of mid or
        // rear roller.
        if (!partsDict.ContainsKey(EditablePartTypeEnum.body) || partsDict[EditablePartTypeEnum.body] == null ||
            !partsDict.ContainsKey(EditablePartTypeEnum.chassis) || partsDict[EditablePartTypeEnum.chassis] == null ||
            !partsDict.ContainsKey(EditablePartTypeEnum.motor) || partsDict[EditablePartTypeEnum.motor] == null ||
            !partsDict.ContainsKey(EditablePartTypeEnum.gearset) || partsDict[EditablePartTypeEnum.gearset] == null ||
            !partsDict.ContainsKey(EditablePartTypeEnum.wheel) || partsDict[EditablePartTypeEnum.wheel] == null ||
            !partsDict.ContainsKey(EditablePartTypeEnum.tire) || partsDict[EditablePartTypeEnum.tire] == null ||
            !partsDict.ContainsKey(EditablePartTypeEnum.frontroller) || partsDict[EditablePartTypeEnum.frontroller] == null ||
            (!partsDict.ContainsKey(EditablePartTypeEnum.midroller) || partsDict[EditablePartTypeEnum.midroller] == null) &&
            (!partsDict.ContainsKey(EditablePartTypeEnum.rearroller) || partsDict[EditablePartTypeEnum.rearroller] == null)
            )
        {
            return false;
        }

        return true;
    }
}
