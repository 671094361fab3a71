/*
 * Contract for setting a cell's expiry time, optionally with a callback that takes an index and a
 * cell.
 */
using UnityEngine;
using UnityEngine.UI;

public interface ICellTimer
{
    void SetTimer(System.DateTime expireTime);

    void SetTimer(System.DateTime expireTime, System.Action<int, ItemCell> expireCallback);
}
