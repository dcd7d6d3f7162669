/*
 * Drives the game through the scene's GameController buttons and checks the saved player, the
 * intents the dialogs read, the published messages and the toasts. The constructor resets the
 * static state the tests share (saves, intents, subscriptions, the GameManager singleton's queue
 * and mail fields, the random seed) and reloads scene 0, so each test begins with a fresh
 * controller. Tests that need a running game call StartGame first, then set player fields directly
 * to reach the case under test. Parallel runs are off because this state is static.
 */
using System.Collections.Generic;
using System.Linq;
using Fs.Framework.Core;
using Fs.Framework.UI;
using Fs.Message;
using Fs.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty save and a fresh load of the example's scene 0, and presses the
/// scene's GameController buttons.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Read once for all tests from Resources/ProjectConfig.json beside the test binary; the
    /// expected money, credit and event texts below come from it, so editing that file changes the
    /// expected figures.
    /// </summary>
    private static readonly ProjectConfig Config = Resources.Load<ProjectConfig>("ProjectConfig");
    /// <summary>
    /// Every Toast published after the scene load, in order; several tests assert the exact list.
    /// </summary>
    private readonly List<string> _toasts = new List<string>();

    public GameTests()
    {
        // The saved player lives in PlayerPrefs, which this stub writes to disk, so without this a
        // test would load the previous test's save.
        PlayerPrefs.DeleteAll();
        IntentManager.ClearIntents();
        MessageAggregator<string>.Instance.ClearSubscribes();
        MessageAggregator<int>.Instance.ClearSubscribes();
        MessageAggregator<ProjectData>.Instance.ClearSubscribes();
        // GameManager is a singleton that survives scene loads here, so its notice queue and mail
        // fields are reset by hand.
        Manager.NotifyQueue.Clear();
        Manager.HideMail = false;
        Manager.MessageIndex = 0;
        // Seed 1 makes starting values and event draws repeat from run to run.
        Random.InitState(1);
        SceneManager.RegisterBuilder(0, Scene.Build);
        SceneManager.LoadScene(0);
        // Subscribed after the load; ExitGame clears it along with the views' subscriptions, which
        // the ExitGame test checks.
        MessageAggregator<string>.Instance.Subscribe("Toast", _toasts.Add);
    }

    private static GameManager Manager => GameManager.Instance;
    private static GameController Controller => Scene.Controller;
    /// <summary>
    /// Fetched on each use, so it follows the player GameManager holds after StartGame or a reload.
    /// </summary>
    private static PlayerModel Player => GameManager.GetPlayer();

    /// <summary>
    /// A dialog counts as open while its GameObject is active, which is what FsView.SetVisibility
    /// toggles.
    /// </summary>
    private static bool Open(FsView dialog) => dialog.gameObject.activeSelf;

    private static ProjectData Pick(string name)
    {
        // Sets the intent that TradeIn and TradeOut read to know which project to trade, as the
        // project list does when a project is picked.
        IntentManager.SetString("ProjectName", name);
        return Player.GetProject(name);
    }

    [Fact]
    public void SceneStartHandsOverTheDialogsAndCarriesTheSavedAchievements()
    {
        // A save with odd money and an unpaid loan: the reload must drop these and keep only the
        // achievement flag, AchieveCredit and HighestRecord.
        SaveUtility.SaveJsonToPrefs("Player",
            new PlayerModel { Money = 1, Loan = 5, 百万富翁 = true, AchieveCredit = 20, HighestRecord = 5000 });
        // This second load reads the save written above; the constructor's load saw an empty one.
        SceneManager.LoadScene(0);

        Assert.Same(Controller.NotifyDialog, Manager.NotifyDialog);
        Assert.Same(Controller.PaymentDialog, Manager.PaymentDialog);
        Assert.Same(Controller.DebitDialog, Manager.DebitDialog);
        Assert.Same(Controller.GameOverDialog, Manager.GameOverDialog);
        Assert.Same(Controller.SpecialNotifyDialog, Manager.SpecialNotifyDialog);
        Assert.Same(Controller.MailDialog, Manager.MailDialog);
        Assert.Equal((Config.InitialMoney, Config.InitialCredit, 0), (Player.Money, Player.Credit, Player.Loan));
        Assert.True(Player.百万富翁);
        Assert.False(Player.千万富翁);
        Assert.Equal((20, 5000), (Player.AchieveCredit, Player.HighestRecord));
        // The record is also handed to the intent that the start screen's RecordView prints.
        Assert.Equal(5000, IntentManager.GetInt("HighestRecord"));
    }

    [Fact]
    public void StartGamePublishesTheFiveProjectsWithinTheirInitialRange()
    {
        var published = new List<ProjectData>();
        // Each project is published under its own name, which is how each view finds its project.
        foreach (var property in Config.ProjectProperties)
            MessageAggregator<ProjectData>.Instance.Subscribe(property.Name, published.Add);
        Controller.StartGame();

        Assert.Equal(5, Player.ProjectData.Count);
        foreach (var property in Config.ProjectProperties)
        {
            var project = Player.GetProject(property.Name);
            // InitialValue is a float pair, cast down to int bounds.
            Assert.InRange(project.Value, (int) property.InitialValue[0], (int) property.InitialValue[1]);
            Assert.Contains(project, published);
        }
    }

    [Fact]
    public void VisitCostsTwoHundredAndShowsOneVisitEvent()
    {
        Controller.StartGame();
        // Visit draws one of the visit events; the test finds which by its text in the notice.
        Controller.Visit();

        var visit = Config.GameEvent.VisitEvent.Single(e => e.Content == IntentManager.GetString("Notification"));
        // Money loses the 200 fee and gains the event's income; credit gains 1 for the round
        // passed plus the event's credit.
        Assert.Equal(Config.InitialMoney - 200 + visit.Income, Player.Money);
        Assert.Equal(Config.InitialCredit + 1 + visit.Credit, Player.Credit);
        Assert.Equal(1, Player.Round);
        Assert.True(Open(Controller.NotifyDialog));

        // 199 is one short of the fee: the visit is refused with a toast, and neither money nor
        // the round moves.
        Player.Money = 199;
        Controller.Visit();
        Assert.Equal((199, 1), (Player.Money, Player.Round));
        Assert.Equal(new[] { "持有资金不足" }, _toasts);
    }

    [Fact]
    public void SleepAdvancesTheRoundAtNoCost()
    {
        var rounds = new List<int>();
        MessageAggregator<int>.Instance.Subscribe("Round", rounds.Add);
        Controller.StartGame();
        Controller.Sleep();

        Assert.Equal((1, Config.InitialMoney), (Player.Round, Player.Money));
        // Round is published to the views after Sleep; the last value seen is 1.
        Assert.Equal(1, rounds.Last());
    }

    [Fact]
    public void LotteryCostsOneHundred()
    {
        Controller.StartGame();
        Controller.Lottery();

        var prize = Config.GameEvent.LotteryEvent.Single(e => e.Content == IntentManager.GetString("Notification"));
        Assert.Equal(Config.InitialMoney - 100 + prize.Income, Player.Money);
        Assert.Equal(1, Player.Round);

        // 99 is one short of the 100 fee, so nothing changes but a toast.
        Player.Money = 99;
        Controller.Lottery();
        Assert.Equal((99, 1), (Player.Money, Player.Round));
        Assert.Equal(new[] { "持有资金不足" }, _toasts);
    }

    [Fact]
    public void TheBigLotteryPrizeGrantsItsAchievementOnce()
    {
        Controller.StartGame();
        // LotteryEvent is small, big and no prize in order; a draw above the small prize's chance
        // and up to the sum of the first two chances is the big prize.
        var band = Config.GameEvent.LotteryEvent[0].Chance;
        // Seeds are tried in turn: each is tested by drawing as Lottery does, then reseeded so
        // Lottery's own draw repeats the same value. This relies on that draw being Lottery's
        // first call to Random.
        for (int seed = 0, wins = 0; wins < 2; seed++)
        {
            Random.InitState(seed);
            var draw = Random.Range(0f, 1f);
            if (draw <= band || draw > band + Config.GameEvent.LotteryEvent[1].Chance) continue;
            Random.InitState(seed);
            Controller.Lottery();
            wins++;
        }

        Assert.True(Player.天降横财);
        // Two big prizes but 10 credit: the achievement's credit is granted only the first time.
        Assert.Equal(10, Player.AchieveCredit);
        // Two fees of 100 and two big-prize incomes.
        Assert.Equal(Config.InitialMoney - 200 + 2 * Config.GameEvent.LotteryEvent[1].Income, Player.Money);
    }

    [Fact]
    public void EachRoundKeepsValuesInRangeRaisesCreditAndReleasesTheLocks()
    {
        Controller.StartGame();
        // Holding every project puts each through the held move, with its amplitude and events, in
        // every round.
        Player.ProjectData.ForEach(p => p.Holding = 10);
        for (var round = 1; round <= 60; round++)
        {
            // Locks are cleared before each Sleep, so the assert below proves the round sets both
            // back.
            Player.ProjectData.ForEach(p => p.CanBuy = p.CanSell = false);
            Controller.Sleep();
            // One credit point per round: after round r credit is InitialCredit + r.
            Assert.Equal(Config.InitialCredit + round, Player.Credit);
            Assert.All(Player.ProjectData, p =>
            {
                Assert.InRange(p.Value, 0, p.MaxValue);
                Assert.True(p.CanBuy && p.CanSell);
            });
        }

        // At 999 a Sleep adds no further point.
        Player.Credit = 999;
        Controller.Sleep();
        Assert.Equal(999, Player.Credit);
    }

    [Fact]
    public void HeldProjectsTakeAtMostOneEventAndAnEventSkipsTheNormalMove()
    {
        Controller.StartGame();
        var projects = Player.ProjectData;
        // Each held project always rises by 7% in a normal move.
        projects.ForEach(p => (p.Value, p.Holding, p.ProjectProperty) = (5000, 20, new ProjectProperty
            { Name = p.Name, MaxValue = p.MaxValue, Chance = new[] { 10f, 0f }, Amplitude = new[] { 7f, 7f } }));
        // Both a special event and a dividend at chance 1, yet the project takes only the special
        // one.
        projects[0].ProjectProperty.SpecialChance = 1;
        projects[0].ProjectProperty.DividendChance = 1;
        projects[1].ProjectProperty.DividendChance = 1;
        projects[2].ProjectProperty.BigFallChance = 1;
        projects[3].Holding = 0;
        Controller.Sleep();

        // Special: +50%, no move. Dividend: paid, then the move. Big fall: -20%, no move.
        // Unheld: 1%. Held: the amplitude, 7%.
        Assert.Equal(new[] { 7500, 5350, 4000, 5050, 5350 }, projects.Select(p => p.Value));
        // Only projects[1]'s dividend is paid: 5000 × 20 / 100 = 1000.
        Assert.Equal(Config.InitialMoney + 5000 * 20 / 100, Player.Money);
        Assert.Equal(StatusType.Fall, projects[2].Status);
        // Sleep shows the first of the three notices at once.
        Assert.Equal(projects[0].Name + "\n" + Config.GameEvent.TikTokEvent.Content, IntentManager.GetString("Notification"));
        // The dividend and big-fall notices wait in the queue for CheckEvent.
        Assert.Equal(2, Manager.NotifyQueue.Count);
    }

    [Fact]
    public void CheckEventShowsTheNoticesInOrderThenOpensTheRoundsMail()
    {
        // A leading S marks a notice for the special dialog; the S is stripped from the text
        // shown.
        Manager.NotifyQueue.Enqueue("a");
        Manager.NotifyQueue.Enqueue("Sb");
        // Round 5 brings MailConfigs[0], shown once the queue is empty.
        Player.Round = 5;

        Controller.CheckEvent();
        Assert.Equal("a", IntentManager.GetString("Notification"));
        Assert.True(Open(Controller.NotifyDialog));
        Controller.CheckEvent();
        Assert.Equal("b", IntentManager.GetString("SpecialNotification"));
        Assert.True(Open(Controller.SpecialNotifyDialog));
        Assert.False(Open(Controller.MailDialog));
        // The mail opens only on the call after the last notice was taken from the queue, and both
        // notice dialogs are closed by then.
        Controller.CheckEvent();
        Assert.False(Open(Controller.NotifyDialog) || Open(Controller.SpecialNotifyDialog));
        Assert.True(Open(Controller.MailDialog));
        Assert.Equal(Config.MailConfigs[0].Message, IntentManager.GetString("Mail"));
    }

    [Fact]
    public void MailAnswersPayTheirCostsAndOneChoiceMailsIgnoreB()
    {
        Controller.StartGame();
        Player.Round = 12;
        Player.Money = 11999;
        Controller.CheckEvent();
        // The answer text carries its cost; answer A here costs 12000, one more than the player
        // has.
        Assert.EndsWith("(-12000)</color>", IntentManager.GetString("OptionA"));
        Controller.OptionA();
        Assert.Equal(new[] { "持有资金不足" }, _toasts);
        // A refused answer leaves the mail open for another try.
        Assert.True(Open(Controller.MailDialog));
        Player.Money = 12000;
        Controller.OptionA();
        Assert.Equal(0, Player.Money);
        Assert.False(Open(Controller.MailDialog));

        // Round 72's mail has a single answer, so B is ignored and the mail stays open.
        Player.Round = 72;
        Controller.CheckEvent();
        Controller.OptionB();
        Assert.True(Open(Controller.MailDialog));

        Player.Round = 40;
        Controller.CheckEvent();
        Controller.OptionA();
        Player.Round = 50;
        Controller.CheckEvent();
        Assert.False(Open(Controller.MailDialog));
    }

    [Fact]
    public void TheAnswersAtRoundsThirtyOneAndEightyOnePickTheLaterMails()
    {
        Controller.StartGame();
        // Exactly the sum of the four answers' costs, as the zero balance at the end confirms.
        Player.Money = 1620000;
        // Each tuple gives the round, whether to answer B, and the MailConfigs index that round
        // must show.
        foreach (var (round, answerB, mail) in new[] { (31, true, 3), (40, false, 5), (81, false, 8), (93, false, 10) })
        {
            Player.Round = round;
            Controller.CheckEvent();
            Assert.Equal(Config.MailConfigs[mail].Message, IntentManager.GetString("Mail"));
            if (answerB) Controller.OptionB();
            else Controller.OptionA();
        }

        Assert.Equal(0, Player.Money);
        Player.Round = 12;
        Controller.CheckEvent();
        Controller.OptionB();
        Player.Round = 116;
        Controller.CheckEvent();
        Assert.False(Open(Controller.MailDialog));
    }

    [Fact]
    public void BuyingPaysTheOldValueRaisesItOnePercentUpAndLocksSelling()
    {
        Controller.StartGame();
        var project = Pick("虚拟主播");
        // Buying pays the old value, 5001, then raises it by 1% rounded up: 50.01 becomes 51,
        // giving 5052.
        project.Value = 5001;
        Controller.TradeIn();

        Assert.Equal((5052, 1, false), (project.Value, project.Holding, project.CanSell));
        Assert.Equal(Config.InitialMoney - 5001, Player.Money);
        // Selling is locked for the rest of the round after a buy, so the holding stays 1.
        Controller.TradeOut();
        Assert.Equal(1, project.Holding);

        // 5051 is one below the new price of 5052, so the buy is refused.
        Player.Money = 5051;
        Controller.TradeIn();
        // At 90 held the buy is refused even with ample money.
        project.Holding = 90;
        Player.Money = 100000;
        Controller.TradeIn();
        Assert.Equal(90, project.Holding);
        Assert.Equal(new[] { "下回合才能卖出", "持有资金不足", "已最大占有" }, _toasts);
    }

    [Fact]
    public void SellingReceivesTheOldValueDropsItOnePercentDownAndLocksBuying()
    {
        Controller.StartGame();
        var project = Pick("虚拟主播");
        (project.Value, project.Holding) = (5099, 2);
        // Selling receives the old value, 5099, then lowers it by 1% rounded down: 50.99 becomes
        // 50, giving 5049.
        Controller.TradeOut();

        Assert.Equal((5049, 1, false), (project.Value, project.Holding, project.CanBuy));
        Assert.Equal(Config.InitialMoney + 5099, Player.Money);
        Controller.TradeIn();
        Assert.Equal(1, project.Holding);

        // None of this project is held, so there is no share to sell.
        Pick("网红制造");
        Controller.TradeOut();
        Assert.Equal(new[] { "下回合才能买入", "份额不足" }, _toasts);
    }

    [Fact]
    public void LoanOffersCreditPointsTimesAThousandOrRepaymentWhileALoanRuns()
    {
        // The offer is credit points times 1000: with 20 achievement credit it reads 70000, while
        // the fresh game in the next test is lent 50000.
        Player.AchieveCredit = 20;
        Controller.Loan();
        Assert.True(Open(Controller.DebitDialog));
        Assert.Contains("贷款数额:70000", IntentManager.GetString("DebitDialog"));
        Assert.False(Open(Controller.PaymentDialog));

        // Any running loan turns the button into repayment instead of a new offer.
        Player.Loan = 1;
        Controller.Loan();
        Assert.True(Open(Controller.PaymentDialog));
    }

    [Fact]
    public void DebitLendsTheOfferForTwentyFourRoundsAtTwoPercentARound()
    {
        Controller.StartGame();
        // Debit lends the offer at once and gives 24 rounds to repay.
        Controller.Debit();
        Assert.Equal((Config.InitialMoney + 50000, 50000, 24), (Player.Money, Player.Loan, Player.ReturnTime));

        Controller.Sleep();
        Controller.Sleep();
        // Interest is 2% of 50000 a round: two rounds give 1000 × 2 = 2000, and the rounds left
        // fall from 24 to 22.
        Assert.Equal((2000, 22), (Player.Interest, Player.ReturnTime));
    }

    [Fact]
    public void PayIsAllOrNothingAndTheDeadlineRepaysOrEndsTheGame()
    {
        Controller.StartGame();
        (Player.Money, Player.Loan, Player.Interest, Player.ReturnTime) = (10000, 9000, 1001, 5);
        // Pay needs loan plus interest in full: 9000 + 1001 = 10001 is one more than 10000, so it
        // is refused and nothing is paid.
        Controller.Pay();
        Assert.Equal(new[] { "资金不足" }, _toasts);
        Assert.Equal(9000, Player.Loan);
        Player.Interest = 1000;
        // 9000 + 1000 = 10000 exactly, so everything is repaid and money ends at 0.
        Controller.Pay();
        Assert.Equal((0, 0, 0, 0), (Player.Money, Player.Loan, Player.Interest, Player.ReturnTime));

        (Player.Money, Player.Loan, Player.ReturnTime) = (10000, 9000, 2);
        // With 2 rounds left the first Sleep only warns; the second reaches the deadline.
        Controller.Sleep();
        Assert.Equal("请及时还清贷款！ 否则后果十分严重！", IntentManager.GetString("Notification"));
        Controller.Sleep();
        Assert.StartsWith("上一次信用贷款的归还期限已", IntentManager.GetString("Notification"));
        // At the deadline the loan and its interest are taken from money: 9000 at 2% for two
        // rounds is 360, so 10000 - 9000 - 360 = 640 remains.
        Assert.Equal((10000 - 9000 - 360, 0), (Player.Money, Player.Loan));

        (Player.Money, Player.Loan, Player.ReturnTime) = (0, 9000, 1);
        Manager.NotifyQueue.Enqueue("pending");
        // Money 0 cannot repay at the deadline, so the game ends: the game-over dialog opens,
        // queued notices are dropped and the pending one is never shown.
        Controller.Sleep();
        Assert.True(Open(Controller.GameOverDialog));
        Assert.Empty(Manager.NotifyQueue);
        Assert.NotEqual("pending", IntentManager.GetString("Notification"));
    }

    [Fact]
    public void AchievementsGrantCreditOnceAndNoticeOnceAGameAndTheRecordIsTakenAtRoundOneHundred()
    {
        Controller.StartGame();
        Player.Money = 500200;
        var streamer = Player.GetProject("虚拟主播");
        (streamer.Value, streamer.Holding) = (20000, 70);
        Controller.Visit();
        // The second Visit repeats the checks, to show nothing is granted or noticed twice in one
        // game.
        Controller.Visit();
        Assert.True(Player.步入财富 && Player.失去理智 && Player.宅男之敌);
        // Three achievements at 10 credit each.
        Assert.Equal(30, Player.AchieveCredit);
        // One notice for this achievement after two visits: a game notices each achievement once.
        Assert.Single(Manager.NotifyQueue, "S" + Config.GameEvent.宅男之敌);

        // UpdateView saves, so the next load carries the earned flags and AchieveCredit into a new
        // game.
        Controller.UpdateView();
        SceneManager.LoadScene(0);
        Controller.StartGame();
        streamer = Player.GetProject("虚拟主播");
        (streamer.Value, streamer.Holding) = (20000, 70);
        (Player.Money, Player.Round) = (1000200, 99);
        // Round 99 plus this visit makes round 100, where the record is taken.
        Controller.Visit();
        // The first game's notice is still queued, as nothing took it out; the second shows the
        // achievement is noticed again in the new game.
        Assert.Equal(2, Manager.NotifyQueue.Count(n => n == "S" + Config.GameEvent.宅男之敌));
        // No credit is granted again for an achievement already earned.
        Assert.Equal(30, Player.AchieveCredit);
        Assert.False(Player.百万富翁);
        Assert.Equal(Player.Money, Player.HighestRecord);
        Assert.Equal(Player.Money, IntentManager.GetInt("HighestRecord"));
    }

    [Fact]
    public void TheAchievementListHidesEarnedEntriesOnly()
    {
        Player.百万富翁 = true;
        // Activating the entries is what the panel does when opened; the earned entry does not
        // stay active.
        Scene.Achievements.ForEach(item => item.gameObject.SetActive(true));

        var shown = Scene.Achievements.Where(item => item.gameObject.activeSelf).Select(item => item.gameObject.name);
        // Every entry but the earned one.
        Assert.Equal(9, shown.Count());
        Assert.DoesNotContain("百万富翁", shown);
    }

    [Fact]
    public void UpdateViewSavesThePlayerForTheNextLoad()
    {
        (Player.亿万富翁, Player.AchieveCredit, Player.Money) = (true, 40, 1);
        // UpdateView writes the save; the reload keeps the achievement and AchieveCredit but
        // restarts money from the config.
        Controller.UpdateView();
        SceneManager.LoadScene(0);

        Assert.True(Player.亿万富翁);
        Assert.Equal((40, Config.InitialMoney), (Player.AchieveCredit, Player.Money));
    }

    [Fact]
    public void ExitGameClearsIntentsAndSubscriptionsAndStartsANewGame()
    {
        var oldController = Controller;
        Controller.StartGame();
        (Player.千万富翁, Player.Money, Player.Round) = (true, 5, 30);
        Controller.UpdateView();
        // Set so the test can see ExitGame reset it.
        Manager.HideMail = true;
        Controller.ExitGame();

        Assert.Equal("", IntentManager.GetString("ProjectName"));
        // The toast subscription was cleared, so this publish reaches no handler.
        MessageAggregator<string>.Instance.Publish("Toast", "t");
        Assert.Empty(_toasts);
        Assert.False(Manager.HideMail);
        // ExitGame loaded the scene again, so Scene holds a new controller, and the manager took
        // over its dialogs.
        Assert.NotSame(oldController, Controller);
        Assert.Same(Controller.MailDialog, Manager.MailDialog);
        // The new game keeps the saved 千万富翁 but restarts money and round; no projects exist until
        // StartGame.
        Assert.Equal((Config.InitialMoney, 0, true), (Player.Money, Player.Round, Player.千万富翁));
        Assert.Empty(Player.ProjectData);
    }
}
