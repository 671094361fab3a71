/*
 * Roller kinds with fixed codes 0 to 4, plus roller position, width and height setup options
 * numbered from 0.
 */
using UnityEngine;

public enum RollerType
{
    NONE = 0,
    SINGLE = 1,
    STICK = 2,
    STICK_TOP = 3,
    DOUBLE = 4,
}

public enum RollerPosSetUp
{
    Unable,
    Side,
    Rear,
    ALL
}

public enum RollerWidthSetUp
{
    Unable,
    Narrow,
    Wide,
    Corner,
    Stable,
    Normal
}

public enum RollerHeight
{
    UNABLE,
    LOWER,
    LOW,
    MIDDLE,
    HIGH
}
