using System;
using System.Collections.Generic;

/// <summary>
/// A player as the menus show it: name, level, currencies, cars and the PvP rank, points and league.
/// MyPlayer is the local player, loaded from the PlayerDataManager and the PvP record;
/// other players (friends, ranks) are built from the server's record of them.
/// </summary>
public class PlayerData
{
    /// <summary>
    /// the league a PvP badge falls in
    /// </summary>
    public enum LeagueEnum
    {
        None,
        Bronze,
        Silver,
        Gold,
        Platinum,
        Diamond,
    }

    private static PlayerData myPlayer;

    public static PlayerData MyPlayer
    {
        get
        {
            if (myPlayer == null)
            {
                myPlayer = new PlayerData();
                AcceptLoadMyPlayerData();
            }
            return myPlayer;
        }
    }

    public string Name;
    public int Level;
    public int Coin;
    public int Gem;
    public int Rank;
    public int RankingPoint;
    public LeagueEnum League;
    public List<LogicalClasses.CarData> Cars = new List<LogicalClasses.CarData>();

    public PlayerData()
    {
    }

    /// <summary>
    /// from the server's record of a player: name, level, rank, total and rankingPts
    /// </summary>
    public PlayerData(Dictionary<string, object> record)
    {
        if (record.ContainsKey("name"))
        {
            Name = (string)record["name"];
        }
        if (record.ContainsKey("level"))
        {
            Level = Convert.ToInt32(record["level"]);
        }
        SetRanking(record);
    }

    public static void AcceptLoadMyPlayerData()
    {
        if (myPlayer == null)
        {
            myPlayer = new PlayerData();
        }

        PlayerDataManager playerDataManager = GameDataManager.PlayerDataManager;
        if (playerDataManager == null || !playerDataManager.IsInitialized)
        {
            return;
        }

        myPlayer.Name = playerDataManager.PlayerName;
        myPlayer.Level = playerDataManager.PlayerLevel;
        myPlayer.Coin = playerDataManager.GetCurrency(StoreDataManager.Currency.coins);
        myPlayer.Gem = playerDataManager.GetCurrency(StoreDataManager.Currency.gems);

        PvpDataManager pvpDataManager = GameDataManager.PvpDataManager;
        if (pvpDataManager != null && pvpDataManager.HasPvpRaceRecord)
        {
            myPlayer.SetRanking(pvpDataManager.GetPlayerRaceRecord(pvpDataManager.GetPvpEventId()));
        }
    }

    private void SetRanking(Dictionary<string, object> record)
    {
        Rank = record.ContainsKey("rank") ? Convert.ToInt32(record["rank"]) : 0;
        RankingPoint = record.ContainsKey("rankingPts") ? Convert.ToInt32(record["rankingPts"]) : 0;
        int total = record.ContainsKey("total") ? Convert.ToInt32(record["total"]) : 0;

        if (GameDataManager.PvpDataManager == null)
        {
            League = LeagueEnum.None;
            return;
        }
        League = GetLeague(GameDataManager.PvpDataManager.GetPvpBadge(Rank, total, RankingPoint));
    }

    public static LeagueEnum GetLeague(PvpDataManager.PVP_Badge badge)
    {
        if (badge == PvpDataManager.PVP_Badge.nothing)
        {
            return LeagueEnum.None;
        }
        if (badge <= PvpDataManager.PVP_Badge.p10)
        {
            return LeagueEnum.Diamond;
        }
        if (badge <= PvpDataManager.PVP_Badge.p51_100)
        {
            return LeagueEnum.Platinum;
        }
        if (badge <= PvpDataManager.PVP_Badge.p201_500)
        {
            return LeagueEnum.Gold;
        }
        if (badge <= PvpDataManager.PVP_Badge.p1001_2000)
        {
            return LeagueEnum.Silver;
        }
        return LeagueEnum.Bronze;
    }
}
