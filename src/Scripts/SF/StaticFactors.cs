/*
 * Holds default roller resistance and angle values, editable in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class PartStaticFactors
{
	public float DEFAULT_ROLLER_RESISTANCE = 1000f;
	public float DEFAULT_ROLLER_ANGLE = 5.0f;
}
