using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Before a race: which racer runs on which lane. One cell for each racer, the player's cell marked;
/// it shows for a while, then hides and calls back.
/// </summary>
public class LaneInfoBox : MonoBehaviour
{
	[SerializeField]
	private RacerInfoCell cellPrefab;

	[SerializeField]
	private Transform cellHolder;

	[SerializeField]
	private float showTime = 2f;

	private List<RacerInfoCell> cells = new List<RacerInfoCell>();

	public void ShowInfos(List<Dictionary<string, object>> racerInfoList, int carLane, Action callback)
	{
		for (int i = 0; i < cells.Count; i++)
		{
			Destroy(cells[i].gameObject);
		}
		cells.Clear();

		for (int i = 0; i < racerInfoList.Count; i++)
		{
			Dictionary<string, object> racerInfo = racerInfoList[i];
			RacerInfoCell cell = Instantiate(cellPrefab);
			cell.gameObject.SetActive(true);
			cell.transform.SetParent(cellHolder);
			cell.transform.localScale = Vector3.one;

			bool isPlayer = racerInfo.ContainsKey("player");
			cell.SetCurrentPlayer(isPlayer);
			cell.PlayerName = racerInfo.ContainsKey("name") ? (string)racerInfo["name"] : string.Empty;
			// all cars run on the same lane when the race is set to one (carLane >= 0)
			cell.lane = ((carLane >= 0 ? carLane : i) + 1).ToString();
			if (racerInfo.ContainsKey("avatarId"))
			{
				ResourcesManager.GetAvatarSprite((string)racerInfo["avatarId"], (Sprite sprite) =>
				{
					cell.AvatarImage.sprite = sprite;
				}, isPlayer);
			}
			cells.Add(cell);
		}

		TweenBridge.delayedCall(gameObject, showTime, () =>
		{
			gameObject.SetActive(false);
			if (callback != null)
			{
				callback();
			}
		});
	}
}
