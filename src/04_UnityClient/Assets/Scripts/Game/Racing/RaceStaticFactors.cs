/*
 * Holds tuning constants for racing: drag, downforce, resistance and stability factors, stability
 * segment times and fail rates, and score factors. Each field gets a default from its initializer,
 * and the parameterless constructor keeps those values. The dictionary constructor overwrites them
 * from a map keyed by short codes. Most keys are required and a few are optional. Two keys hold
 * comma-separated lists that fill several fields at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Google.Protobuf;


[Serializable]
public class RaceStaticFactors
{
    public float GRAVITY = 9.81f;                    //重力加速度 m/s^2
    public float AIR_DENSITY = 1.2f;                 //空气密度 kg/m^3
    public float CRF = 0.02f;                        //赛车滚动阻力系数
    public float DOWNFORCE_FACTOR = 0.001f;          //下压力系数
    public float DOWNFORCE_DEFAULT = 1.5f;           //默认附加下压力系数
    public float MASS_DOWNFORCE_FACTOR = 2.5f;       //质量下压力系数
    public float CORNER_STAB_FACTOR = 1f;            //弯道离心力系数
    public float WAVE_STAB_FACTOR = 1f;              //波浪阻力\稳定性基础系数
    public float CORNER_RESI_FACTOR = 1f;            //弯道阻力波浪阻力系数
    public float WAVE_RESI_FACTOR = 1f;              //弯道阻力波浪阻力系数
    public float ROLLER_ANGLE_RESI_FACTOR = 0.05f;   //弯道缓冲角阻力系数
    public float ROLLER_ANGLE_STAB_FACTOR = 0.05f;   //弯道缓冲角稳定性系数
    public float JUMP_ANGLE_DEC_FACTOR = 0.01f;      //跳跃赛段角度牵引系数
    public float JUMP_SPEED_DEC_FACTOR = 0.5f;       //跳跃赛段减速系数
    public float INCAR_RESISTANCE_FACTOR = 0.0001f;  //入站减速系数
    public float STRAIGHT_RESISTANCE_FACTOR = 0.00001f;    //直线阻力系数
    public float CORNER_RESISTANCE_FACTOR = 0.00002f;    //弯道阻力系数
    public float CLIMB_RESISTANCE_FACTOR = 0.00002f; //上坡阻力系数
    public float ROLLER_STAB_FACTOR = 0.001f;        //到达滚轴稳定性影响系数
    public float WEIGHT_STAB_FACTOR = 0.1f;          //质量轮稳定性增加系数
    public float VELOCITY_INC_STAB_FACTOR = 0.05f;   //速度提升稳定性增加系数
    public float VELOCITY_DEC_STAB_FACTOR = 0.3f;    //速度过低稳定性增加系数
    public float STEERANGLE_STAB_FACTOR = 20f;    //弯道方向盘转角稳定性影响系数
    public float GRADIENT_STAB_FACTOR = 0.5f;    //上坡稳定性系数
    public float STAB_SEGMENT_SAFE = 50f;    //安全状态分段秒
    public float STAB_SEGMENT_NORMAL = 30f;      //一般状态分段秒
    public float STAB_SEGMENT_DANGER = 20f;     //危险状态分段秒
    /// <summary>
    /// Fail rates for the safe, normal, danger and deadline states are filled together from the
    /// four entries of SFR_DEF, in that order.
    /// </summary>
    public float STAB_FAIL_RATE_SAFE = 0f;    //安全状态墩坊概率
    public float STAB_FAIL_RATE_NORMAL = 0.1f;    //一般状态墩坊概率
    public float STAB_FAIL_RATE_DANGER = 0.5f;    //危险状态墩坊概率
    public float STAB_FAIL_RATE_DEADLINE = 1f;  //绝杀状态墩坊概率
    public float VELOCITY_SCORE_FACTOR = 0.5f;      //速度得分系数
    public float STAB_SCORE_FACTOR = 10f;      //稳定性得分系数
    public int STAB_DISPLAY_FACTOR = 1000; //客户端显示稳定性系数
    /// <summary>
    /// The dictionary constructor never reads this field or the next three, so they keep these
    /// initializer values after it runs.
    /// </summary>
    public float ANTI_RESISTANCE_MAX = 1000; //最大阻力  
    public float ROLLER_ANGLE_STAB_MAX = 1000; //弯道缓冲角度稳定性上限
    public float OFF_TRACK_DIS = 0.2f;    //墩坊时后退长度系数
    public float OFF_RESISTANCE_FACTOR = 0.2f; //墩坊阻力影响系数

    /// <summary>
    /// This field has no initializer, so it stays 0 unless the map supplies EN_ST.
    /// </summary>
    public int EN_ST;    //是否启用体力功能系数

    public RaceStaticFactors()
    {
    }
    
    /// <summary>
    /// Field initializers run before this body, so each assignment replaces a default, and a key
    /// skipped by its ContainsKey check leaves its default in place.
    /// </summary>
    public RaceStaticFactors(Dictionary<string, object> dict)
    {
        // Keys read without a ContainsKey check are required: a missing one makes the indexer
        // throw KeyNotFoundException, and construction stops there.
        GRAVITY = Convert.ToSingle(dict["GRAVITY"]);
        AIR_DENSITY = Convert.ToSingle(dict["AD"]);
        CRF = Convert.ToSingle(dict["CRF"]);
        DOWNFORCE_FACTOR = Convert.ToSingle(dict["DF"]);
        DOWNFORCE_DEFAULT = Convert.ToSingle(dict["DF_DEF"]);
        MASS_DOWNFORCE_FACTOR = Convert.ToSingle(dict["MDF"]);
        if (dict.ContainsKey("CORNER_STAB"))
            CORNER_STAB_FACTOR = Convert.ToSingle(dict["CORNER_STAB"]);
        if (dict.ContainsKey("WAVE_STAB"))
            WAVE_STAB_FACTOR = Convert.ToSingle(dict["WAVE_STAB"]);
        if (dict.ContainsKey("CORNER_RESI"))
            CORNER_RESI_FACTOR = Convert.ToSingle(dict["CORNER_RESI"]);
        if (dict.ContainsKey("WAVE_RESI"))
            WAVE_RESI_FACTOR = Convert.ToSingle(dict["WAVE_RESI"]);
        ROLLER_ANGLE_RESI_FACTOR = Convert.ToSingle(dict["RAR"]);
        ROLLER_ANGLE_STAB_FACTOR = Convert.ToSingle(dict["RAS"]);
        JUMP_ANGLE_DEC_FACTOR = Convert.ToSingle(dict["JAD"]);
        JUMP_SPEED_DEC_FACTOR = Convert.ToSingle(dict["JSD"]);
        INCAR_RESISTANCE_FACTOR = Convert.ToSingle(dict["ICR"]);
        STRAIGHT_RESISTANCE_FACTOR = Convert.ToSingle(dict["STR"]);
        CORNER_RESISTANCE_FACTOR = Convert.ToSingle(dict["COR"]);
        CLIMB_RESISTANCE_FACTOR = Convert.ToSingle(dict["CLR"]);
        ROLLER_STAB_FACTOR = Convert.ToSingle(dict["RST"]);
        WEIGHT_STAB_FACTOR = Convert.ToSingle(dict["WST"]);
        VELOCITY_INC_STAB_FACTOR = Convert.ToSingle(dict["VIST"]);
        VELOCITY_DEC_STAB_FACTOR = Convert.ToSingle(dict["VDST"]);
        STEERANGLE_STAB_FACTOR = Convert.ToSingle(dict["SAST"]);
        GRADIENT_STAB_FACTOR = Convert.ToSingle(dict["GST"]);


        // SS_DEF is cast to string, and a non-string value throws InvalidCastException. It is
        // parsed by Util.StringToFloatArray with ',' as separator, and the first three values
        // become the safe, normal and danger segment times, so "50,30,20" gives 50, 30 and 20.
        // Fewer than three entries throws IndexOutOfRangeException.
        float[] segTimes = Util.StringToFloatArray((string)dict["SS_DEF"], ',');
        STAB_SEGMENT_SAFE = segTimes[0];
        STAB_SEGMENT_NORMAL = segTimes[1];
        STAB_SEGMENT_DANGER = segTimes[2];
        // SFR_DEF needs at least four entries, and any entries past the fourth are ignored.
        float[] failRates = Util.StringToFloatArray((string)dict["SFR_DEF"], ',');
        STAB_FAIL_RATE_SAFE = failRates[0];
        STAB_FAIL_RATE_NORMAL = failRates[1];
        STAB_FAIL_RATE_DANGER = failRates[2];
        STAB_FAIL_RATE_DEADLINE = failRates[3];


        VELOCITY_SCORE_FACTOR = Convert.ToSingle(dict["V_SC"]);
        STAB_SCORE_FACTOR = Convert.ToSingle(dict["ST_SC"]);
        // Convert.ToInt32 rounds a fractional value to the nearest integer and sends halfway cases
        // to the even one, so 2.5 becomes 2.
        STAB_DISPLAY_FACTOR = Convert.ToInt32(dict["ST_DISPLAY"]);
        if(dict.ContainsKey("EN_ST"))
            EN_ST = Convert.ToInt32(dict["EN_ST"]);
    }
}
