/*
 * Estimates mini-car performance from part values set in the inspector. MotorTorqueLoad turns
 * weight and resistance into a torque load. RPMOutputWithLoad feeds that load through CurrentCount
 * and BatteryPowerOutput, and through the motor's efficiency, to get output rpm. LinearVelocity
 * then converts rpm into speed.
 */
using UnityEngine;

public class PartsAttributeTest : MonoBehaviour {

	public Battery		battery;
	public Motor		motor;
	public Gearset		gearset;
	public Tire			tire;
	public Body			body;
	public Chassis		chassis;
	public Wheel		wheel;
	public Bumper		frontBumper;
	public RollerSet	frontRollerSet;
	public Bumper		sideBumper;
	public RollerSet	sideRollerSet;
	public Bumper		rearBumper;
	public RollerSet	rearRollerSet;

	/// <summary>
	/// Added to the part weights in TotalWeight.
	/// </summary>
	public float		extraWeight;
	[Range(0,1)]
	public float		trackResistanceScale;
	
	public float		trackResistance			= 0.0002f; //f
	public float		inCarResistance			= 0.0001f; //kg

	/// <summary>
	/// Power is voltage times the current, capped at maxCurrent. For example, 3 V, maxCurrent 2,
	/// current 2.5 gives 6.
	/// </summary>
	public float BatteryPowerOutput(float current)
	{
		if (current > battery.maxCurrent)
			return battery.voltage * battery.maxCurrent;
		else
			return battery.voltage * current;
	}

	/// <summary>
	/// Interpolates linearly from currentCnsp at Torque to maxCurrentCnsp at MaxTorque. Past
	/// MaxTorque it continues from maxCurrentCnsp with the same slope. The result is capped at the
	/// battery's maxCurrent. Example: Torque 1, MaxTorque 3, currents 0.5/1.5, load 2 gives 1.0;
	/// load 4 gives 1.5 + 1.5 = 3.0.
	/// </summary>
	public float CurrentCount(float torqueLoad)
	{
		float current = motor.currentCnsp;
		if (torqueLoad <= motor.Torque)
			current = motor.currentCnsp;
		else if (torqueLoad <= motor.MaxTorque)
			current = motor.currentCnsp + (motor.maxCurrentCnsp - motor.currentCnsp) * (torqueLoad - motor.Torque) / (motor.MaxTorque - motor.Torque);
		else
			current = motor.maxCurrentCnsp + (motor.maxCurrentCnsp - motor.currentCnsp) * (torqueLoad - motor.Torque) / (motor.MaxTorque - motor.Torque);

		if (current > battery.maxCurrent)
			return battery.maxCurrent;
		else
			return current;
	}

	public void RPMOutputWithLoad(float torqueLoad, out float currentReq, out float rpmOut)
	{
		currentReq	= CurrentCount(torqueLoad);
		// Dividing power by torque gives an angular speed. The factor 60 / 2π turns it into rpm,
		// and the gear ratio divides it down.
		rpmOut		= BatteryPowerOutput(currentReq) * motor.Efficiency(torqueLoad) * 60 / torqueLoad / Mathf.PI / 2 / gearset.ratio;
	}

	public float LinearVelocity(float rpm)
	{
		return tire.radius * rpm * 0.10472f * 3.6f; // radius(cm) * rps * (1M/100cm) * 2(IT PI) * 60(M) * 60(H) / (1Km/1000m)
	}


	public float TotalWeight()
	{
		// Bumpers and roller sets are not included in the sum.
		return battery.weight + motor.weight + gearset.weight + tire.weight + body.weight + chassis.weight + wheel.weight + extraWeight;
	}

	public float TotalResistance()
	{
		// A scaled track term plus the mean of the chassis, tire and gearset resistances times
		// inCarResistance.
		return trackResistance * trackResistanceScale + (chassis.resistance * 1 + tire.resistance * 1 + gearset.resistance * 1) / 3 * inCarResistance;
	}

	public float MotorTorqueLoad()
	{
		// Weight is divided by 1000 before multiplying by gravity. The result is multiplied back
		// by 1000 on return.
		float normalForce = TotalResistance() * TotalWeight() / 1000 * 9.81f; // kg * (m/s2)
		float wheelTorque = normalForce * tire.radius / gearset.ratio;
		return wheelTorque * 1000;
	}

	[System.Serializable]
	public class Body
	{
		public float resistance;
		public float weight;
	}

	[System.Serializable]
	public class Battery
	{
		public float voltage;
		public float maxCurrent;
		public float capacity;
		public float weight;
	}

	[System.Serializable]
	public class Motor
	{
		public float rev;
		public float maxRev;
		public float torque;
		public float maxTorque;
		public float currentCnsp;
		public float maxCurrentCnsp;
		public float weight;

		/// <summary>
		/// Raw inspector values are divided by 1000 here. The load comparisons use these scaled
		/// values.
		/// </summary>
		public float Torque 	{ get { return torque / 1000; } }
		public float MaxTorque	{ get { return maxTorque / 1000; } }


		/// <summary>
		/// Picks one of three fixed efficiencies by load band. It uses strict comparisons, so a
		/// load exactly at Torque falls in the normal band.
		/// </summary>
		public float Efficiency(float torqueLoad)
		{
			if (torqueLoad < Torque)
				return EfficiencyLowT;
			else if (torqueLoad < MaxTorque)
				return EfficiencyNormal;
			else
				return EfficiencyMaxT;
		}


		public float EfficiencyLowT
		{
			get { return Torque * rev * 0.10472f / (2.4f * currentCnsp); }
		}

		public float EfficiencyNormal
		{
			// Uses the averages of torque, rev and current between the rated and max points.
			get { return (Torque + MaxTorque) / 2 * (rev + maxRev) / 2 * 0.10472f / (2.4f * (currentCnsp + maxCurrentCnsp) / 2); }
		}

		public float EfficiencyMaxT
		{
			get { return (MaxTorque) * rev * 0.10472f / (2.4f * maxCurrentCnsp); }
		}

	}

	[System.Serializable]
	public class Gearset
	{
		public float ratio;
		[Range(0,1)]
		public float resistance;
		public float weight;
	}

	[System.Serializable]
	public class Tire
	{
		[Range(0,1)]
		public float resistance;
		public float radius;
		public float width;
		public float weight;
	}

	[System.Serializable]
	public class Chassis
	{
		[Range(0,1)]
		public float resistance;
		public float weight;
	}

	[System.Serializable]
	public class Wheel
	{
		public float radius;
		public float width;
		public float weight;
	}

	[System.Serializable]
	public class Bumper
	{
		public float width;
		public float weight;
	}

	[System.Serializable]
	public class Roller
	{
		public float radius;
		public float weight;
	}

	[System.Serializable]
	public class RollerSet
	{
		public float height;
		public float weight;
	}
}
