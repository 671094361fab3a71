/*
 * Models a resource that regains one unit every interval seconds up to a maximum. The current
 * amount is computed from the last server-recorded value, the elapsed time and a clock offset to
 * the server. SetState records those inputs, and CurrentValue and SecondsToIncrement derive from
 * them on each read. timer() is a coroutine that polls these values every frame to fire onTick and
 * onValueChange. TimeOffset is static, so every instance shares the offset set by the most recent
 * SetState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TicketTimer {
  public static TimeSpan TimeOffset = new TimeSpan(0);

  protected double lastValue;
  protected double maxValue;
  protected int interval;
  protected DateTime lastUpdateTime;
  public enum TicketTypeEnum {
    Stamina = 0,
    EventKey = 1,
    PVCTicket = 2,
  };

  public System.Action<int> onTick;
  public System.Action onValueChange;

  public static void SetAllTimerStartingStates(Dictionary<string, object> _ticketData) {
    StaminaTimer.SetStartingData(_ticketData);
    PVCTicketTimer.SetStartingData(_ticketData);
    EventKeyTimer.SetStartingData(_ticketData);
  }

  /// <summary>
  /// Formats seconds as mm:ss, switching to hh:mm:ss from one hour up; 3725 first gives 62:05, then
  /// 01:02:05.
  /// </summary>
  public static string RetrieveTimeRepresentation(int _time) {
    int _min = _time / 60;
    int _sec = _time % 60;
    string _timeRemain = _min.ToString("00") + ":" + _sec.ToString("00");

    if (_min >= 60) {
      int _hour = _min / 60;
      _min = _min % 60;
      
      _timeRemain = _hour.ToString("00") + ":" + _min.ToString("00") + ":" + _sec.ToString("00");
    }
    return _timeRemain;
  }

  public static int GetCurrentTime() {
    DateTime _serverDT = DateTime.UtcNow + TimeOffset;
    return GetDateTimeTotalSeconds(_serverDT);
  }

  public static int GetDateTimeTotalSeconds(DateTime _dateTime) {
    // Whole seconds since the Unix epoch; the fractional part is truncated by the int cast.
    return (int)(_dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
  }

  public int Interval { get { return interval; } }

  public void SetState(Dictionary<string, object> dict) {
    DateTime dt = DateTime.ParseExact(
      (string)dict["lastUpdate"], "yyyy-MM-dd HH:mm:ss.FFF", null);
    DateTime serverdt = DateTime.ParseExact(
      (string)dict["serverTime"], "yyyy-MM-dd HH:mm:ss.FFF", null);

    SetState(Convert.ToDouble(dict["qty"]), 
             Convert.ToDouble(dict["max"]), 
             Convert.ToInt32(dict["interval"]), 
             dt, 
             serverdt);
  }

  public void SetState(double lastVal, double maxVal, int itv, DateTime lastUpdate, DateTime serverNow) {
    lastValue = lastVal;
    maxValue = maxVal;
    interval = itv;
    lastUpdateTime = lastUpdate;
    // The estimated server clock is set 10 seconds behind the server time that was sent.
    TimeOffset = serverNow - DateTime.UtcNow - TimeSpan.FromSeconds(10);
  }

  public int CurrentValue {
    get {
      DateTime _serverDT = DateTime.UtcNow + TimeOffset;
      double deltaT = _serverDT.Subtract(lastUpdateTime).TotalSeconds;
      if (lastValue >= maxValue) {
        return (int)Math.Floor(lastValue);
      }
      // Example: lastValue 3, max 10, interval 300 and 750 s elapsed give 3 + 2.5, which is
      // floored to 5; negative elapsed time counts as zero.
      return (int)Math.Floor(Math.Min(maxValue, lastValue + Math.Max(0, deltaT) / interval));
    }
  }
  
  public int MaxValue {
    get {
      return (int)Math.Round(maxValue);
    }
  }

  public int SecondsToIncrement {
    get {
      DateTime _serverDT = DateTime.UtcNow + TimeOffset;
      double deltaT = _serverDT.Subtract(lastUpdateTime).TotalSeconds;
      double cv = Math.Min(maxValue, CurrentValue + 1);
      // With those numbers the next unit is 6, which is reached at 300 × 3 = 900 s, so 150 s
      // remain; at the maximum this returns 0.
      return (int)Math.Ceiling(Math.Max(0, interval * (cv - lastValue) - deltaT));
    }
  }

  public void Refill() {
    lastValue = MaxValue;
    // Restarting the elapsed time from now keeps CurrentValue at the new full value.
    lastUpdateTime = DateTime.UtcNow + TimeOffset;
  }

  // This will run forever unless StopCoroutine is called.
  public IEnumerator timer() {
    while (true) {
      // When the value is full, _t is 0, so each frame skips the inner loop and fires
      // onValueChange and onTick(0).
      float _t = SecondsToIncrement;
      int _v = CurrentValue;

      if (onValueChange != null) {
        onValueChange();
      }
      while (_t > 0) {
        _t = SecondsToIncrement;
        
        if (onTick != null) {
          onTick((int)Math.Ceiling(_t));
        }

        // onValueChange fires only when the floored value changes, not on every tick.
        if (CurrentValue != _v) {
          _v = CurrentValue;
          if (onValueChange != null) {
            onValueChange();
          }
        }
        yield return null;
      }

      if (onTick != null) {
        onTick(0);
      }

      yield return null;
    }
  }

}
