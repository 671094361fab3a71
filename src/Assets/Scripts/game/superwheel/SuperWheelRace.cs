using UnityEngine;
using CartBaseRace;

using Com.Dorvivo.Minilegend;
using Newtonsoft.Json.Linq;
using Ralmero;
using UI.Bus;

public enum PowerupsTypeEnum
{
    AutoStart = 0,
    Battery = 1,
    Oil = 2,
}
