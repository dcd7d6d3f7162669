// The host's part, since Unity itself does not run here: builds scene 0, presses the buttons
// typed on standard input and prints what the scene's views would show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fs.Framework.Core;
using Fs.Framework.UI;
using Fs.Message;
using UnityEngine;
using UnityEngine.SceneManagement;

string[] buttons =
{
    "StartGame", "Visit", "Sleep", "Lottery", "CheckEvent", "OptionA", "OptionB", "Loan", "Debit", "Pay",
    "UpdateView", "ExitGame", "TradeIn", "TradeOut"
};
SceneManager.RegisterBuilder(0, Scene.Build);
SceneManager.LoadScene(0);
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine($"[{line}]");
    var words = line.Trim().Split(' ', 2);
    try
    {
        if (words[0] == "Achievements")
        {
            Scene.ShowAchievements();
            continue;
        }

        if (!buttons.Contains(words[0]) || words[0].StartsWith("Trade") != (words.Length == 2))
        {
            Console.WriteLine("unknown: " + line);
            continue;
        }

        // What the project list does when the player picks a project.
        if (words.Length == 2) IntentManager.SetString("ProjectName", words[1]);
        typeof(GameController).GetMethod(words[0])!
            .Invoke(Scene.Controller, BindingFlags.DoNotWrapExceptions, null, null, null);
        // Debit and Pay lie on their dialogs, which close with the press, as the scene wires them.
        if (words[0] == "Debit") Scene.Controller.DebitDialog.SetVisibility(false);
        if (words[0] == "Pay") Scene.Controller.PaymentDialog.SetVisibility(false);
    }
    catch (Exception e)
    {
        // As Unity's console, which logs what a button throws and goes on.
        Debug.Log(e);
    }

    Scene.PrintDialogs();
}

/// <summary>Scene 0: the game controller with its dialogs, the views and the achievement panel.</summary>
public static class Scene
{
    public static GameController Controller;
    public static List<AchievementItem> Achievements;

    private static readonly Dictionary<string, string[]> DialogTexts = new Dictionary<string, string[]>
    {
        ["NotifyDialog"] = new[] { "Notification" },
        ["PaymentDialog"] = new[] { "PaymentDialog" },
        ["DebitDialog"] = new[] { "DebitDialog" },
        ["GameOverDialog"] = new string[0],
        ["SpecialNotifyDialog"] = new[] { "SpecialNotification" },
        ["MailDialog"] = new[] { "Mail", "OptionA", "OptionB" }
    };

    public static void Build()
    {
        Controller = new GameObject("GameController").AddComponent<GameController>();
        foreach (var field in typeof(GameController).GetFields())
        {
            var dialog = new GameObject(field.Name);
            dialog.SetActive(false);
            field.SetValue(Controller, dialog.AddComponent<FsView>());
        }

        new GameObject("HighestRecord").AddComponent<RecordView>();
        Achievements = Enum.GetValues<AchievementItem.AchivementType>().Select(type =>
        {
            var entry = new GameObject(type.ToString());
            entry.SetActive(false);
            var item = entry.AddComponent<AchievementItem>();
            typeof(AchievementItem).GetField("_type", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(item, type);
            return item;
        }).ToList();

        // The views subscribe anew with each load, since ExitGame clears the subscriptions.
        foreach (var key in new[] { "Credit", "Bonus", "CreditPoint", "Money", "Round", "ProjectHolding", "ProjectValue" })
            MessageAggregator<int>.Instance.Subscribe(key, value => Console.WriteLine($"{key}: {value}"));
        foreach (var key in new[] { "Loan", "Interest", "ReturnTime", "Toast" })
            MessageAggregator<string>.Instance.Subscribe(key, value => Console.WriteLine($"{key}: {value}"));
        foreach (var key in new[] { "短视频自媒体", "网红制造", "虚拟主播", "假面骑装", "地球防卫" })
            MessageAggregator<ProjectData>.Instance.Subscribe(key,
                p => Console.WriteLine($"{key}: value {p.Value}, holding {p.Holding}, {p.Status}"));
    }

    /// <summary>Opens the achievement panel, prints the entries still shown and closes it.</summary>
    public static void ShowAchievements()
    {
        Achievements.ForEach(item => item.gameObject.SetActive(true));
        var shown = Achievements.Where(item => item.gameObject.activeSelf).Select(item => item.gameObject.name);
        Console.WriteLine("Achievements: " + string.Join(" ", shown));
        Achievements.ForEach(item => item.gameObject.SetActive(false));
    }

    public static void PrintDialogs()
    {
        foreach (var field in typeof(GameController).GetFields())
        {
            if (!((FsView) field.GetValue(Controller))!.gameObject.activeSelf) continue;
            var texts = DialogTexts[field.Name].Select(IntentManager.GetString);
            Console.WriteLine($"{field.Name}: {string.Join(" | ", texts)}".TrimEnd(' ', ':'));
        }
    }
}

/// <summary>The start screen's record, read from the intent that GameManager sets.</summary>
public class RecordView : MonoBehaviour
{
    private void Start()
    {
        Console.WriteLine($"HighestRecord: {IntentManager.GetInt("HighestRecord")}");
    }
}
