/// <summary>
/// The player's steering in a race, graded on the HUD (RaceStatusPanelView.PlayGradeAnimation shows the grade's name).
/// </summary>
public static class CarSteer
{
	public enum SteerGrade
	{
		MISS,
		GOOD,
		GREAT,
		PERFECT,
	}
}
