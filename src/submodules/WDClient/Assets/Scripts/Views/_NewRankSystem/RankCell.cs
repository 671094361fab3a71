/*
 * Ranking row that adds a ranking point label to the player cell, filled after the name and level
 * in AcceptSetData.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankCell : FriendListPlayerCell
{
    protected int rankingPoint;
    [SerializeField]
    protected Text rankingPointText;

    public int RankingPoint
    {
        get
        {
            return rankingPoint;
        }

        set
        {
            rankingPoint = value;

            // N0 adds group separators and no decimals, so 12345 shows as 12,345 under an English
            // culture.
            rankingPointText.text = rankingPoint.ToString("N0");
        }
    }

    public override void AcceptSetData(PlayerData _playerData)
    {
        base.AcceptSetData(_playerData);
        RankingPoint = _playerData.RankingPoint;
    }
}
