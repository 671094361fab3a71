/*
 * Win types and race modes. order and TOUR share value 0 with win_opponent and STORY, and NULL is
 * -1.
 */
using UnityEngine;

public enum WinType
{
    win_opponent = 0,
	time_attack,
	order = win_opponent,
}

public enum RaceMode
{
	STORY = 0,
    ACTIVITY = 1,
	PVP = 2,
	TEST_PVP = 3,
	TA = 4,
	TEST_TA = 5,
	TOUR = STORY,
	NULL = -1,
}
