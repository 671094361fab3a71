/*
 * Power-up kinds with fixed codes: 0 AutoStart, 1 Battery, 2 Oil.
 */
using UnityEngine;

using Com.Dorvivo.Minilegend;
using Newtonsoft.Json.Linq;
using Ralmero;

public enum PowerupsTypeEnum
{
    AutoStart = 0,
    Battery = 1,
    Oil = 2,
}
