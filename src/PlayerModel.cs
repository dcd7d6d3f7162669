using System;
using System.Collections.Generic;

/// <summary>
/// One game's player, saved whole under "Player". Only the achievement flags, AchieveCredit and
/// HighestRecord are carried into the next game; the 当前 flags hold for the current game alone.
/// </summary>
[Serializable]
public class PlayerModel
{
    public int Money;
    public int Credit;
    public int Bonus;
    public int AchieveCredit;
    public int HighestRecord;
    public int Loan;
    public int Interest;
    public int ReturnTime;
    public int Round;
    public List<ProjectData> ProjectData;

    public bool 步入财富;
    public bool 百万富翁;
    public bool 千万富翁;
    public bool 亿万富翁;
    public bool 失去理智;
    public bool 天降横财;
    public bool 羡慕不来;
    public bool 宅男之敌;
    public bool 第一型号;
    public bool 最强机师;

    public bool 当前羡慕不来;
    public bool 当前宅男之敌;
    public bool 当前第一型号;
    public bool 当前最强机师;

    public ProjectData GetProject(string name)
    {
        return ProjectData.Find(p => p.Name == name);
    }
}

/// <summary>
/// A project in the current game: its value, the player's holding and this round's trade locks.
/// </summary>
[Serializable]
public class ProjectData
{
    public string Name;
    public StatusType Status;
    public int Value;
    public int MaxValue;
    public int Holding;
    public bool CanBuy;
    public bool CanSell;
    public ProjectProperty ProjectProperty;
}

public enum StatusType
{
    Rise,
    Remain,
    Fall
}

public enum TradeType
{
    Buy,
    Sell
}

public enum OptionType
{
    Visit,
    Sleep,
    Lottery
}
