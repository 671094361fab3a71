/*
 * Wraps a TicketTimer in a singleton component fed from the "Stamina" entry of the starting data.
 * Unlike the event key and PVC wrappers, the timer is created and its coroutine started once, in
 * Start. SetState only replaces the timer's fields, and the running loop reads those fields every
 * frame, so new state takes effect without a restart.
 */
using System.Collections.Generic;
using UnityEngine;

public class StaminaTimer : Twitchy.TwitchySingleton<StaminaTimer> {
  public static StaminaTimer Instance {
    get {
      return instance;
    }
  }

  void Awake() {
    EstablishTwitchySingleton(this);
  }

  void Start() {
    if (Timer == null) {
      Timer = new TicketTimer();
    }
    StartCoroutine(Timer.timer());
  }

  void OnDestroy() {
    StopAllCoroutines();
  }

  TicketTimer Timer;

  public static int Value {
    get {
      return Instance.Timer.CurrentValue;
    }
  }

  public static int MaxValue {
    get {
      return Instance.Timer.MaxValue;
    }
  }

  public static void SetStartingData(Dictionary<string, object> _data) {
    Instance.SetState(_data["Stamina"] as Dictionary<string, object>);
  }

  public void SetState(Dictionary<string, object> _data) {
    if (Timer == null) {
      Timer = new TicketTimer();
    }
    // No coroutine restart is needed here, because the loop started in Start polls this same timer
    // object.
    Timer.SetState(_data);
  }

  public static System.Action<int> OnTick {
    get {
      return instance.Timer.onTick;
    }
    set {
      instance.Timer.onTick = value;
    }
  }

  public static System.Action OnValueChange {
    get {
      return instance.Timer.onValueChange;
    }
    set {
      instance.Timer.onValueChange = value;
    }
  }

  public static int SecondsToFull {
    get {
      if (instance.Timer == null) {
        return 0;
      }
      if (Value >= MaxValue) {
        return 0;
      }
      return instance.Timer.SecondsToIncrement + (MaxValue - Value - 1) * Instance.Timer.Interval;
    }
  }
}
