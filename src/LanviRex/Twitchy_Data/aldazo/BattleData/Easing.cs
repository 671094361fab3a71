/*
 * EaseIn and EaseOut take the same EasingType, and any type not handled in a switch, Linear
 * included, returns the step unchanged.
 */
using System;

public enum EasingType
{
	Linear,
	Quad,
	easeInSine
}

// Easing curves over a step from 0 to 1.
public static class Easing
{
	public static double EaseIn(double linearStep, EasingType type)
	{
		switch (type)
		{
			case EasingType.Quad:
				return linearStep * linearStep;
			case EasingType.easeInSine:
				return 1.0 - Math.Cos(linearStep * Math.PI / 2.0);
			default:
				return linearStep;
		}
	}

	public static double EaseOut(double linearStep, EasingType type)
	{
		switch (type)
		{
			case EasingType.Quad:
				// Mirrors Quad's ease-in: at 0.5, 1 - 0.25 gives 0.75.
				return 1.0 - (1.0 - linearStep) * (1.0 - linearStep);
			case EasingType.easeInSine:
				return Math.Sin(linearStep * Math.PI / 2.0);
			default:
				return linearStep;
		}
	}
}
