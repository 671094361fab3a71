/*
 * Adds nothing to Parts; ModelCar places rollers at its reference offsets.
 */
using UnityEngine;

public class StayParts : Parts {

}
