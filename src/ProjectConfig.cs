using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's data, loaded from Resources/ProjectConfig. MailConfigs needs the 12 mails that
/// CheckMail shows, by index.
/// </summary>
public class ProjectConfig : ScriptableObject
{
    public int InitialCredit;
    public int InitialMoney;
    public List<ProjectProperty> ProjectProperties;
    public List<MailConfig> MailConfigs;
    public GameEvent GameEvent;
}

/// <summary>
/// Pairs are [min, max]; Chance is [rise, remain] in tenths, Amplitude in percent. The other
/// chances are between 0 and 1, and 0 turns that event off.
/// </summary>
[Serializable]
public class ProjectProperty
{
    public string Name;
    public float[] InitialValue;
    public int MaxValue;
    public float[] Chance;
    public float[] Amplitude;
    public float SpecialChance;
    public float DividendChance;
    public float BigRiseChance;
    public float BigFallChance;
}

/// <summary>
/// An empty OptionB makes a mail with a single answer.
/// </summary>
[Serializable]
public class MailConfig
{
    public string Message;
    public string OpitionA;
    public string OptionB;
    public int OpitionACost;
    public int OpitionBCost;
}

[Serializable]
public class GameEvent
{
    public EventConfig TikTokEvent;
    public EventConfig RedPeopleEvent;
    public EventConfig VirtualStreamer;
    public EventConfig MaskKnight;
    public EventConfig EarthDefend;
    public EventConfig ProfitEvent;
    public EventConfig BigRiseEvent;
    public EventConfig BigFallEvent;
    /// <summary>Credit, plain and income event, in this order.</summary>
    public List<EventConfig> VisitEvent;
    /// <summary>Small, big and no prize, in this order.</summary>
    public List<EventConfig> LotteryEvent;

    public string 羡慕不来;
    public string 第一型号;
    public string 宅男之敌;
    public string 最强机师;
}

[Serializable]
public class EventConfig
{
    public string Content;
    public float Ratio;
    public float Chance;
    public int Credit;
    public int Income;
}
