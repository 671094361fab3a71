/*
 * Motor slot carrying a doubleShaft flag, read from mount data, that ModelCar matches against the
 * chassis.
 */
using UnityEngine;
using System.Collections.Generic;

public class MotorParts : Parts {

    [SerializeField] bool doubleShaft;

    public bool DoubleShaft {
        get { return doubleShaft;}
    }

    public override void SetData (Dictionary<string, object> data) {
        base.SetData(data);
        doubleShaft = (bool)data["doubleShaft"];
    }
}
