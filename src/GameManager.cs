/*
 * Runs a turn-based investment game in which the player holds shares in configured projects and
 * advances rounds by visiting, sleeping or buying a lottery ticket. The player can also take a
 * credit loan and answer mails that appear at fixed rounds. A single static PlayerModel holds the
 * game state, and most changes end in UpdateView, which publishes values by key through the
 * message aggregator and saves the model to player prefs. NextRound resolves the chosen action and
 * calls ShuffleProject, which advances the round, charges loan interest, moves each project's
 * value and queues notification texts. CheckEvent shows those texts one at a time, then offers the
 * mail for the current round. OnGameReady must run first and OnGameStart before trading or rounds,
 * since they build the state the other methods read.
 */
using System;
using System.Collections.Generic;
using Fs.Core;
using Fs.Extension;
using Fs.Framework.Core;
using Fs.Framework.UI;
using Fs.Message;
using Fs.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class GameManager : USingleton<GameManager>
{
    #region Properties

    /// <summary>
    /// Static, so it outlives the scene reload in OnGameRestart and can be read through GetPlayer
    /// and GetPlayerMoney. It is null until InitPlayer runs.
    /// </summary>
    private static PlayerModel _playerModel;
    /// <summary>
    /// Loaded in Awake from Resources. It supplies the initial money and credit, the project
    /// properties, the event tables and the mail texts.
    /// </summary>
    private ProjectConfig _projectConfig;

    /// <summary>
    /// Texts waiting for CheckEvent, shown oldest first. An entry starting with S goes to the
    /// special dialog with the S removed.
    /// </summary>
    public Queue<string> NotifyQueue = new Queue<string>();
    public FsView NotifyDialog;
    public FsView PaymentDialog;
    public FsView DebitDialog;
    public FsView GameOverDialog;
    public FsView MailDialog;
    public FsView SpecialNotifyDialog;
    /// <summary>
    /// 邮件对应index
    /// </summary>
    public int MailIndex;
    public int OptionACost;
    public int OptionBCost;
    /// <summary>
    /// Set when the player closes a mail chain: option B at round 12, or option A at round 40 or 93
    /// while MessageIndex is 0. While it is set, CheckMail shows nothing. Only OnGameRestart clears
    /// it.
    /// </summary>
    public bool HideMail;
    /// <summary>
    /// Picks between two mail variants at rounds 40 and 93 by adding 0 or 1 to the base index. The
    /// options at rounds 31 and 81 set it.
    /// </summary>
    public int MessageIndex;

    #endregion

    protected override void Awake()
    {
        base.Awake();
        // Unity runs Awake before Start for scene objects, so the config is loaded before
        // GameController.Start calls OnGameReady.
        _projectConfig = Resources.Load<ProjectConfig>("ProjectConfig");
    }

    private void InitPlayer()
    {
        // Only the lifetime fields come from the saved record: the highest record, achievement
        // credit and achievement flags. Money, credit, bonus and projects start fresh from the
        // config each game. The per-game 当前 flags are not copied, so they start false.
        var player = SaveUtility.LoadJsonFromPrefs<PlayerModel>("Player") ?? new PlayerModel();
        _playerModel = new PlayerModel
        {
            Bonus = 0,
            Credit = _projectConfig.InitialCredit,
            Money = _projectConfig.InitialMoney,
            AchieveCredit = player.AchieveCredit,
            HighestRecord = player.HighestRecord,
            ProjectData = new List<ProjectData>(),
            步入财富 = player.步入财富,
            百万富翁 = player.百万富翁,
            千万富翁 = player.千万富翁,
            亿万富翁 = player.亿万富翁,
            失去理智 = player.失去理智,
            天降横财 = player.天降横财,
            羡慕不来 = player.羡慕不来,
            宅男之敌 = player.宅男之敌,
            第一型号 = player.第一型号,
            最强机师 = player.最强机师
        };
        IntentManager.SetInt("HighestRecord", _playerModel.HighestRecord);
    }

    /// <summary>
    /// Builds one ProjectData per configured property, unheld and open to both buying and selling,
    /// and publishes each under its project name. The starting value is drawn between
    /// InitialValue[0] and InitialValue[1] and truncated to int. Projects are appended to
    /// ProjectData, so this relies on InitPlayer having made a fresh empty list.
    /// </summary>
    private void InitProjects()
    {
        foreach (var property in _projectConfig.ProjectProperties)
        {
            var data = new ProjectData
            {
                Name = property.Name,
                Status = StatusType.Remain,
                Holding = 0,
                CanSell = true,
                CanBuy = true,
                MaxValue = property.MaxValue,
                Value = (int) Random.Range(property.InitialValue[0], property.InitialValue[1]),
                ProjectProperty = property
            };
            _playerModel.ProjectData.Add(data);
            this.Publish(property.Name, data);
        }
    }

    /// <summary>
    /// Offers repayment while a loan is outstanding. Otherwise it offers a new loan of 1000 per
    /// credit point, the same sum MakeDebit pays out. The texts are passed through IntentManager
    /// for the dialogs.
    /// </summary>
    public void ShowLoanDialog()
    {
        if (_playerModel.Loan > 0)
        {
            IntentManager.SetString("PaymentDialog",
                $"当前贷款:{_playerModel.Loan} \n产生利息:{_playerModel.Interest} \n必须还清款项之后才能进行下 一次信用贷款！ \n是否立刻还款？");
            PaymentDialog.SetVisibility(true);
        }
        else
        {
            IntentManager.SetString("DebitDialog",
                $"当前信用点数:{_playerModel.Credit + _playerModel.Bonus + _playerModel.AchieveCredit} 贷款数额:{(_playerModel.Credit + _playerModel.Bonus + _playerModel.AchieveCredit) * 1000} \n每回合将会产生百分之二的贷 款利息，如不能在时限内还款 则游戏结束，请谨慎操作！");
            DebitDialog.SetVisibility(true);
        }
    }

    public void MakeDebit()
    {
        // Credit points are Credit + Bonus + AchieveCredit. For example, 60 points add 60000 to
        // both Money and Loan. The sum is added to any existing Loan rather than replacing it.
        _playerModel.Money += (_playerModel.Credit + _playerModel.Bonus + _playerModel.AchieveCredit) * 1000;
        _playerModel.Loan += (_playerModel.Credit + _playerModel.Bonus + _playerModel.AchieveCredit) * 1000;
        // The loan falls due 24 rounds later. ShuffleProject counts this down and, when it reaches
        // 0, either repays the loan or ends the game.
        _playerModel.ReturnTime = 24;
        UpdateView();
    }

    public void PayDebit()
    {
        // Repays all or nothing: money must cover the loan plus accrued interest. For example, a
        // 60000 loan with 6000 interest needs 66000.
        if (_playerModel.Money >= _playerModel.Loan + _playerModel.Interest)
        {
            _playerModel.Money -= _playerModel.Loan + _playerModel.Interest;
            _playerModel.Loan = 0;
            _playerModel.Interest = 0;
            // A zero ReturnTime also makes UpdateView publish -- for the due time.
            _playerModel.ReturnTime = 0;
            UpdateView();
        }
        else
        {
            this.Publish("Toast", "资金不足");
        }
    }
    

    /// <summary>
    /// Shows one queued text per call, hiding and then re-showing the matching dialog so it opens
    /// again with the new text. When nothing is queued, it hides both notification dialogs and
    /// moves on to the mail for the current round.
    /// </summary>
    public void CheckEvent()
    {
        if (NotifyQueue.Count > 0)
        {
            var str = NotifyQueue.Dequeue();
            if (str.StartsWith("S"))
            {
                str = str.Remove(0, 1);
                IntentManager.SetString("SpecialNotification", str);
                SpecialNotifyDialog.SetVisibility(false);
                SpecialNotifyDialog.SetVisibility(true);
            }
            else
            {
                IntentManager.SetString("Notification", str);
                NotifyDialog.SetVisibility(false);
                NotifyDialog.SetVisibility(true);
            }
        }
        else
        {
            SpecialNotifyDialog.SetVisibility(false);
            NotifyDialog.SetVisibility(false);
            CheckMail();
        }
    }

    /// <summary>
    /// Mail appears only at the listed rounds, using Round as already advanced by ShuffleProject.
    /// At rounds 40 and 93, MessageIndex chooses between two adjacent config entries (4 or 5, 9 or
    /// 10), which is why the fixed indices skip 5 and 10.
    /// </summary>
    private void CheckMail()
    {
        if (!HideMail)
        {
            switch (_playerModel.Round)
            {
                case 5:
                    ShowMail(0);
                    break;
                case 12:
                    ShowMail(1);
                    break;
                case 18:
                    ShowMail(2);
                    break;
                case 31:
                    ShowMail(3);
                    break;
                case 40:
                    ShowMail(4 + MessageIndex);
                    break;
                case 50:
                    ShowMail(6);
                    break;
                case 72:
                    ShowMail(7);
                    break;
                case 81:
                    ShowMail(8);
                    break;
                case 93:
                    ShowMail(9 + MessageIndex);
                    break;
                case 116:
                    ShowMail(11);
                    break;
            }
        }
    }

    /// <summary>
    /// Publishes the mail text and both option labels. A positive configured cost is added on a new
    /// line in red as a negative number, so a cost of 12000 shows (-12000). OptionB later checks
    /// the stored OptionB label to tell whether a second answer exists.
    /// </summary>
    private void ShowMail(int index)
    {
        IntentManager.SetString("Mail", _projectConfig.MailConfigs[index].Message);
        IntentManager.SetString("OptionA",
            _projectConfig.MailConfigs[index].OpitionA + (_projectConfig.MailConfigs[index].OpitionACost > 0
                ? $"\n<color=red>({-_projectConfig.MailConfigs[index].OpitionACost})</color>"
                : ""));
        IntentManager.SetString("OptionB",
            _projectConfig.MailConfigs[index].OptionB + (_projectConfig.MailConfigs[index].OpitionBCost > 0
                ? $"\n<color=red>({-_projectConfig.MailConfigs[index].OpitionBCost})</color>"
                : ""));
        MailIndex++;
        MailDialog.SetVisibility(true);
    }

    /// <summary>
    /// Applies the first answer of the mail for the current round. A branch that charges money
    /// returns with a toast when funds are short, leaving the mail open. Otherwise the mail closes
    /// and UpdateView publishes and saves the result.
    /// </summary>
    public void OptionA()
    {
        switch (_playerModel.Round)
        {
            case 12:
                if (_playerModel.Money >= 12000)
                {
                    _playerModel.Money -= 12000;
                }
                else
                {
                    this.Publish("Toast", "持有资金不足");
                    return;
                }

                break;
            case 31:
                // The round-31 choice sets which variant appears at round 40: option A picks
                // variant 0, and option B pays 120000 for variant 1.
                MessageIndex = 0;
                break;
            case 40:
                // Choosing A on variant 0 stops all later mails in this game.
                if (MessageIndex == 0)
                {
                    HideMail = true;
                    print("hide");
                }

                break;
            case 50:
                // Adding 100 to base Credit raises the next loan by 100000.
                _playerModel.Credit += 100;
                break;
            case 81:
                if (_playerModel.Money >= 1500000)
                {
                    _playerModel.Money -= 1500000;
                    // Paying at round 81 selects variant 1 for round 93, whose option A then keeps
                    // mails coming.
                    MessageIndex = 1;
                }
                else
                {
                    this.Publish("Toast", "持有资金不足");
                    return;
                }

                break;
            case 93:
                if (MessageIndex == 0)
                {
                    HideMail = true;
                }

                break;
        }

        MailDialog.SetVisibility(false);
        UpdateView();
    }

    public void OptionB()
    {
        // An empty OptionB label means the mail has only one answer, so this call does nothing and
        // the mail stays open.
        if (IntentManager.GetString("OptionB").Length > 0)
        {
            switch (_playerModel.Round)
            {
                case 12:
                    // Declining at round 12 hides all later mails.
                    HideMail = true;
                    break;
                case 31:
                    if (_playerModel.Money >= 120000)
                    {
                        _playerModel.Money -= 120000;
                        MessageIndex = 1;
                    }
                    else
                    {
                        this.Publish("Toast", "持有资金不足");
                        return;
                    }

                    break;
                case 81:
                    MessageIndex = 0;
                    break;
                // At rounds 40, 50 and 93, option B only closes the mail.
                case 40:
                    break;
                case 50:
                    break;
                case 93:
                    break;
            }

            MailDialog.SetVisibility(false);
            UpdateView();
        }
    }

    /// <summary>
    /// Overwrites the Player record with the whole model. InitPlayer later reads back only the
    /// lifetime fields.
    /// </summary>
    private void SaveData()
    {
        SaveUtility.SaveJsonToPrefs("Player", _playerModel);
    }

    /// <summary>
    /// Publishes every displayed value by key, then saves. Credit is published without Bonus, while
    /// CreditPoint includes it, matching the loan formula. A zero loan, interest or due time
    /// publishes -- instead of 0. Each project is republished under its own name.
    /// </summary>
    public void UpdateView()
    {
        this.Publish("Credit", _playerModel.Credit + _playerModel.AchieveCredit);
        this.Publish("Bonus", _playerModel.Bonus);
        this.Publish("CreditPoint", _playerModel.Credit + _playerModel.Bonus + _playerModel.AchieveCredit);
        this.Publish("Money", _playerModel.Money);
        this.Publish("Round", _playerModel.Round);
        this.Publish("Loan", _playerModel.Loan == 0 ? "--" : _playerModel.Loan.ToString());
        this.Publish("Interest", _playerModel.Interest == 0 ? "--" : _playerModel.Interest.ToString());
        this.Publish("ReturnTime", _playerModel.ReturnTime == 0 ? "--" : _playerModel.ReturnTime.ToString());
        _playerModel.ProjectData.ForEach(p => { this.Publish(p.Name, p); });
        SaveData();
    }

    /// <summary>
    /// Resolves the chosen action, then advances one round through ShuffleProject. Visit and
    /// Lottery charge a fee first and refuse with a toast when money is short.
    /// </summary>
    public void NextRound(OptionType type)
    {
        switch (type)
        {
            case OptionType.Visit:
                if (_playerModel.Money < 200)
                {
                    this.Publish("Toast", "持有资金不足");
                    return;
                }

                _playerModel.Money -= 200;
                // Publishes and saves the fee deduction before the roll.
                UpdateView();
                // The roll is a float in [0,1], compared against cumulative chances from entries
                // 0, 1 and 2. For example, with credit chance 0.2 and plain chance 0.5, a roll of
                // 0.6 gives the plain event and 0.8 gives the income event.
                var visitChance = Random.Range(0f, 1);
                var creditEvent = _projectConfig.GameEvent.VisitEvent[0];
                var plainEvent = _projectConfig.GameEvent.VisitEvent[1];
                var incomeEvent = _projectConfig.GameEvent.VisitEvent[2];

                if (visitChance <= creditEvent.Chance)
                {
                    IntentManager.SetString("Notification", creditEvent.Content);
                    _playerModel.Credit += creditEvent.Credit;
                }
                else if (visitChance > creditEvent.Chance && visitChance <= creditEvent.Chance + plainEvent.Chance)
                {
                    IntentManager.SetString("Notification", plainEvent.Content);
                }
                else if (visitChance > creditEvent.Chance + plainEvent.Chance)
                {
                    IntentManager.SetString("Notification", incomeEvent.Content);
                    _playerModel.Money += incomeEvent.Income;
                }

                NotifyDialog.SetVisibility(true);
                ShuffleProject();
                break;
            case OptionType.Sleep:
                ShuffleProject();
                // Each branch draws its own roll in 1..100. The first hits 1 time in 100. The
                // second is drawn only after a miss and hits on a 2, so overall it happens 99/100
                // × 1/100 of the time.
                if (Random.Range(1, 101) == 1)
                {
                    IntentManager.SetString("Notification", "★昨天居然梦到财神爷握着你\n的手，会有什么好事呢？\n持有资金+100000");
                    _playerModel.Money += 100000;
                    NotifyDialog.SetVisibility(true);
                }
                else if (Random.Range(1, 101) == 2)
                {
                    IntentManager.SetString("Notification", "★睡觉不盖被，亲人两行泪！\n一场突入起来的感冒让你在医\n院里整整呆了一个星期！\n持有资金-10000");
                    _playerModel.Money -= 10000;
                    // Money is floored at 0.
                    if (_playerModel.Money < 0)
                    {
                        _playerModel.Money = 0;
                    }
                    
                    NotifyDialog.SetVisibility(true);
                }
                else
                {
                    // With no dream event, the view is refreshed and the texts queued by
                    // ShuffleProject are shown straight away.
                    UpdateView();
                    CheckEvent();
                }
                break;
            case OptionType.Lottery:
                if (_playerModel.Money < 100)
                {
                    this.Publish("Toast", "持有资金不足");
                    return;
                }
                _playerModel.Money -= 100;
                UpdateView();
                var lotteryChance = Random.Range(0f, 1);
                var smallPrize = _projectConfig.GameEvent.LotteryEvent[0];
                var bigPrize = _projectConfig.GameEvent.LotteryEvent[1];
                var noPrize = _projectConfig.GameEvent.LotteryEvent[2];

                // Uses the same cumulative scheme as Visit: entry 0 is the small prize, 1 the big
                // prize and 2 no prize. Any roll above both chances gives no prize.
                if (lotteryChance <= smallPrize.Chance)
                {
                    IntentManager.SetString("Notification", smallPrize.Content);
                    NotifyDialog.SetVisibility(true);
                    _playerModel.Money += smallPrize.Income;
                }
                else if (lotteryChance > smallPrize.Chance && lotteryChance <= smallPrize.Chance + bigPrize.Chance)
                {
                    // The first big prize ever earns 10 achievement credit, once. The flag
                    // persists across games.
                    if (!_playerModel.天降横财)
                    {
                        _playerModel.天降横财 = true;
                        _playerModel.AchieveCredit += 10;
                    }

                    IntentManager.SetString("Notification", bigPrize.Content);
                    _playerModel.Money += bigPrize.Income;
                }
                else
                {
                    IntentManager.SetString("Notification", noPrize.Content);
                }

                NotifyDialog.SetVisibility(true);
                ShuffleProject();
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>
    /// Awards one-time achievements worth 10 AchieveCredit each and queues notices for the
    /// project-based ones. Lifetime flags keep the credit from being paid twice across games. The
    /// 当前 flags, which start false each game, let a notice be queued once per game. ShuffleProject
    /// calls this once per project each round, and Trade calls it after a sale, so the flags are
    /// what stop repeated awards.
    /// </summary>
    private void CheckAchievement()
    {
        // At round 100, the larger of current money and the old record becomes the new record and
        // is republished.
        if (_playerModel.Round == 100)
        {
            _playerModel.HighestRecord = _playerModel.Money > _playerModel.HighestRecord
                ? _playerModel.Money
                : _playerModel.HighestRecord;
            IntentManager.SetInt("HighestRecord", _playerModel.HighestRecord);
        }

        // Money milestones and the 50-share holding milestone count only before round 100.
        if (_playerModel.Round < 100)
        {
            if (!_playerModel.失去理智 && _playerModel.GetProject("虚拟主播").Holding >= 50)
            {
                _playerModel.失去理智 = true;
                _playerModel.AchieveCredit += 10;
            }

            if (!_playerModel.步入财富 && _playerModel.Money >= 500000)
            {
                _playerModel.步入财富 = true;
                _playerModel.AchieveCredit += 10;
            }

            if (!_playerModel.百万富翁 && _playerModel.Money >= 1000000)
            {
                _playerModel.百万富翁 = true;
                _playerModel.AchieveCredit += 10;
            }

            if (!_playerModel.千万富翁 && _playerModel.Money >= 10000000)
            {
                _playerModel.千万富翁 = true;
                _playerModel.AchieveCredit += 10;
            }

            if (!_playerModel.亿万富翁 && _playerModel.Money >= 100000000)
            {
                _playerModel.亿万富翁 = true;
                _playerModel.AchieveCredit += 10;
            }
        }


        if (_playerModel.GetProject("网红制造").Value >= 30000 &&
            _playerModel.GetProject("网红制造").Holding >= 60 &&
            _playerModel.GetProject("短视频自媒体").Holding >= 15)
        {
            if (!_playerModel.羡慕不来)
            {
                _playerModel.羡慕不来 = true;
                _playerModel.当前羡慕不来 = true;
                _playerModel.AchieveCredit += 10;
                // The S prefix routes this notice to the special dialog. The 第一型号 and 最强机师 notices
                // go to the ordinary dialog.
                NotifyQueue.Enqueue("S" + _projectConfig.GameEvent.羡慕不来);
            }
            else if (!_playerModel.当前羡慕不来)
            {
                _playerModel.当前羡慕不来 = true;
                NotifyQueue.Enqueue("S" + _projectConfig.GameEvent.羡慕不来);
            }
        }

        if (_playerModel.GetProject("假面骑装").Holding >= 50 && _playerModel.GetProject("假面骑装").Value >= 700000)
        {
            if (!_playerModel.第一型号)
            {
                _playerModel.第一型号 = true;
                _playerModel.当前第一型号 = true;
                _playerModel.AchieveCredit += 10;
                NotifyQueue.Enqueue(_projectConfig.GameEvent.第一型号);
            }
            else if (!_playerModel.当前第一型号)
            {
                _playerModel.当前第一型号 = true;
                NotifyQueue.Enqueue(_projectConfig.GameEvent.第一型号);
            }
        }

        if (_playerModel.GetProject("虚拟主播").Value >= 20000 && _playerModel.GetProject("虚拟主播").Holding >= 70)
        {
            if (!_playerModel.宅男之敌)
            {
                _playerModel.宅男之敌 = true;
                _playerModel.当前宅男之敌 = true;
                _playerModel.AchieveCredit += 10;
                NotifyQueue.Enqueue("S" + _projectConfig.GameEvent.宅男之敌);
            }
            else if (!_playerModel.当前宅男之敌)
            {
                _playerModel.当前宅男之敌 = true;
                NotifyQueue.Enqueue("S" + _projectConfig.GameEvent.宅男之敌);
            }
        }

        if (_playerModel.GetProject("地球防卫").Holding >= 50 && _playerModel.GetProject("地球防卫").Value >= 2000000)
        {
            if (!_playerModel.最强机师)
            {
                _playerModel.最强机师 = true;
                _playerModel.当前最强机师 = true;
                _playerModel.AchieveCredit += 10;
                NotifyQueue.Enqueue(_projectConfig.GameEvent.最强机师);
            }
            else if (!_playerModel.当前最强机师)
            {
                _playerModel.当前最强机师 = true;
                NotifyQueue.Enqueue(_projectConfig.GameEvent.最强机师);
            }
        }
    }

    /// <summary>
    /// Advances one round: counts down any loan, raises credit, then moves each project. Held
    /// projects may first get a special event, a dividend, a big rise or a big fall. Unheld
    /// projects only take the ordinary random move.
    /// </summary>
    private void ShuffleProject()
    {
        _playerModel.Round++;
        if (_playerModel.Loan > 0)
        {
            // Interest is 2% of the principal per round, integer-divided and not compounded. For
            // example, a 60000 loan adds 1200 each round.
            _playerModel.Interest += _playerModel.Loan * 2 / 100;
            _playerModel.ReturnTime--;
            // On the due round, the loan is repaid automatically if money covers it. Otherwise the
            // game ends: queued notices are dropped and the round's project moves are skipped.
            if (_playerModel.ReturnTime == 0)
            {
                if (_playerModel.Money >= _playerModel.Loan + _playerModel.Interest)
                {
                    // PayDebit cannot fail here because the same condition was just checked. It
                    // also publishes and saves.
                    PayDebit();
                    NotifyQueue.Enqueue("上一次信用贷款的归还期限已\n到，为了保持群友之间的信任\n你急忙还清了贷款！");
                }
                else
                {
                    NotifyQueue.Clear();
                    GameOverDialog.SetVisibility(true);
                    return;
                }
            }
            else if (_playerModel.ReturnTime == 1)
            {
                NotifyQueue.Enqueue("请及时还清贷款！ 否则后果十分严重！");
            }
        }

        // Credit rises by 1 per round while Credit + Bonus is below 999.
        if (_playerModel.Credit + _playerModel.Bonus < 999)
        {
            _playerModel.Credit += 1;
        }

        _playerModel.ProjectData.ForEach(p =>
        {
            bool bigRise = false, bigFall = false, specialEvent = false;
            // Only held projects roll for events. Because of the else-if chain, only the first of
            // dividend, big rise and big fall with a positive chance is ever rolled. So a project
            // with any dividend chance never gets a big rise or fall.
            if (p.Holding >= 1)
            {
                if (p.ProjectProperty.SpecialChance > 0 &&
                    p.ProjectProperty.SpecialChance >= Random.Range(0f, 1f))
                {
                    specialEvent = true;
                    Debug.Log("发生特殊事件 " + p.Name);
                    p.Status = StatusType.Rise;

                    switch (p.Name)
                    {
                        case "短视频自媒体":
                            NotifyQueue.Enqueue(p.Name + "\n" + _projectConfig.GameEvent.TikTokEvent.Content);
                            // A special event adds a configured ratio of the value, truncated to
                            // int. For example, ratio 0.5 on 10000 adds 5000.
                            p.Value += (int) (p.Value * _projectConfig.GameEvent.TikTokEvent.Ratio);
                            break;
                        case "网红制造":
                            NotifyQueue.Enqueue(p.Name + "\n" + _projectConfig.GameEvent.RedPeopleEvent.Content);
                            p.Value += (int) (p.Value * _projectConfig.GameEvent.RedPeopleEvent.Ratio);
                            break;
                        case "虚拟主播":
                            NotifyQueue.Enqueue(p.Name + "\n" + _projectConfig.GameEvent.VirtualStreamer.Content);
                            p.Value += (int) (p.Value * _projectConfig.GameEvent.VirtualStreamer.Ratio);
                            break;
                        case "假面骑装":
                            NotifyQueue.Enqueue(p.Name + "\n" + _projectConfig.GameEvent.MaskKnight.Content);
                            p.Value += (int) (p.Value * _projectConfig.GameEvent.MaskKnight.Ratio);
                            break;
                        case "地球防卫":
                            NotifyQueue.Enqueue(p.Name + "\n" + _projectConfig.GameEvent.EarthDefend.Content);
                            p.Value += (int) (p.Value * _projectConfig.GameEvent.EarthDefend.Ratio);
                            break;
                    }
                }
                else if (p.ProjectProperty.DividendChance > 0)
                {
                    if (Random.Range(0f, 1f) <= p.ProjectProperty.DividendChance)
                    {
                        Debug.Log($"项目{p.Name}获得分红{p.Value * p.Holding / 100}");
                        // The dividend is 1% of the value per share held, so value 5000 with 10
                        // shares pays 500. It sets no flag, so the ordinary move still follows.
                        _playerModel.Money += p.Value * p.Holding / 100;
                        NotifyQueue.Enqueue(
                            p.Name + "\n" + _projectConfig.GameEvent.ProfitEvent.Content + $"\n持有资金+{p.Value * p.Holding / 100}");
                    }
                }
                else if (p.ProjectProperty.BigRiseChance > 0)
                {
                    bigRise = Random.Range(0f, 1f) <= p.ProjectProperty.BigRiseChance;
                    if (bigRise)
                    {
                        p.Status = StatusType.Rise;
                        Debug.Log($"项目{p.Name}价值大涨 | 价值 {p.Value * _projectConfig.GameEvent.BigRiseEvent.Ratio} | 极限价值 {p.ProjectProperty.MaxValue}");
                        p.Value += (int) (p.Value * _projectConfig.GameEvent.BigRiseEvent.Ratio);
                        NotifyQueue.Enqueue(p.Name + "\n" + _projectConfig.GameEvent.BigRiseEvent.Content);
                    }
                }
                else if (p.ProjectProperty.BigFallChance > 0)
                {
                    bigFall = Random.Range(0f, 1f) <= p.ProjectProperty.BigFallChance;
                    if (bigFall)
                    {
                        p.Status = StatusType.Fall;
                        Debug.Log($"项目{p.Name}价值大跌20% | 价值 {p.Value * _projectConfig.GameEvent.BigFallEvent.Ratio} | 极限价值 {p.ProjectProperty.MaxValue}");
                        // The ratio is added, so the value falls only if BigFallEvent.Ratio is
                        // negative.
                        p.Value += (int) (p.Value * _projectConfig.GameEvent.BigFallEvent.Ratio);
                        NotifyQueue.Enqueue(p.Name + "\n" + _projectConfig.GameEvent.BigFallEvent.Content);
                    }
                }

                // Keeps event results within 0..MaxValue.
                p.Value = Mathf.Clamp(p.Value, 0, p.ProjectProperty.MaxValue);
            }

            // Runs once per project per round, after that project's events.
            CheckAchievement();
            // Reopens buying and selling that a trade locked during the previous round.
            p.CanSell = true;
            p.CanBuy = true;
            // A project hit by a special event or a big move skips the ordinary move this round.
            if (bigFall || bigRise || specialEvent) return;
            var chance = Random.Range(1, 101);
            // Chance entries are cast to int and then scaled by 10 into a percentage. For example,
            // 3 and 4 give a rise on rolls 1..30, no change on 31..70 and a fall on 71..100.
            var rise = (int) p.ProjectProperty.Chance[0] * 10;
            var remain = (int) p.ProjectProperty.Chance[1] * 10;

            if (chance <= rise)
            {
                p.Status = StatusType.Rise;
            }
            else if (chance > rise && chance <= rise + remain)
            {
                p.Status = StatusType.Remain;
            }
            else
            {
                p.Status = StatusType.Fall;
            }

            // Unheld projects move by a fixed 1%. Held projects move by a random amplitude from
            // the config range, cast to int before taking the percentage. For example, value 5000
            // with amplitude 5 becomes 5250 on a rise or 4750 on a fall.
            var amplitude = p.Holding >= 1
                ? Random.Range(p.ProjectProperty.Amplitude[0], p.ProjectProperty.Amplitude[1])
                : 1;
            switch (p.Status)
            {
                case StatusType.Rise:
                    p.Value += p.Value * (int) amplitude / 100;
                    // Rise and Fall fall through to Remain, which clamps the value to 0..MaxValue.
                    goto case StatusType.Remain;
                case StatusType.Fall:
                    p.Value -= p.Value * (int) amplitude / 100;
                    goto case StatusType.Remain;
                case StatusType.Remain:
                    p.Value = Mathf.Clamp(p.Value, 0, p.ProjectProperty.MaxValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        });
    }

    /// <summary>
    /// Buys or sells one share of the project named by the ProjectName intent, at its current
    /// value. Buying raises the value by 1% rounded up and blocks selling that project until the
    /// next round. Selling lowers it by 1% rounded down and blocks buying.
    /// </summary>
    public void Trade(TradeType type)
    {
        var projectName = IntentManager.GetString("ProjectName");
        var projectData = _playerModel.GetProject(projectName);

        switch (type)
        {
            case TradeType.Buy:
                if (projectData.CanBuy)
                {
                    // Holdings are capped at 90 shares.
                    if (projectData.Holding >= 90)
                    {
                        this.Publish("Toast", "已最大占有");
                        return;
                    }

                    if (_playerModel.Money >= projectData.Value)
                    {
                        projectData.CanSell = false;
                        var value = projectData.Value;
                        // The price paid is the value before the rise. For example, buying at 5000
                        // costs 5000 and leaves the value at 5050.
                        projectData.Value += Mathf.CeilToInt(value / 100f);
                        projectData.Value = Mathf.Clamp(projectData.Value, 0, projectData.MaxValue);
                        projectData.Holding++;
                        _playerModel.Money -= value;
                        Debug.Log($"{projectName}当前价值{projectData.Value} | 持有份额{projectData.Holding} | 持有资金{_playerModel.Money}");
                    }
                    else
                    {
                        this.Publish("Toast", "持有资金不足");
                    }
                }
                else
                {
                    this.Publish("Toast", "下回合才能买入");
                }

                break;
            case TradeType.Sell:
                if (projectData.CanSell)
                {
                    if (projectData.Holding > 0)
                    {
                        Debug.Log("执行卖出份额操作");
                        projectData.CanBuy = false;
                        var value = projectData.Value;
                        // Uses integer division: selling at 5050 pays 5050 and lowers the value by
                        // 50, to 5000.
                        projectData.Value -= value / 100;
                        projectData.Holding--;
                        _playerModel.Money += value;
                        // A sale raises money, so the money milestones are checked at once.
                        CheckAchievement();
                        Debug.Log($"{projectName}当前价值{projectData.Value} | 持有份额{projectData.Holding} | 持有资金{_playerModel.Money}");
                    }
                    else
                    {
                        this.Publish("Toast", "份额不足");
                    }
                }
                else
                {
                    this.Publish("Toast", "下回合才能卖出");
                }

                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }

        // The trade panel's holding and value are published here, separately from the per-project
        // update in UpdateView.
        this.Publish("ProjectHolding", projectData.Holding);
        this.Publish("ProjectValue", projectData.Value);
        UpdateView();
    }

    /// <summary>
    /// Ends the game by reloading scene 0. Intents and all three message aggregators are cleared
    /// first, so only views in the reloaded scene stay subscribed. The static player model survives
    /// and is rebuilt by InitPlayer on the next OnGameReady.
    /// </summary>
    public void OnGameRestart()
    {
        HideMail = false;
        _playerModel.Bonus = 0;
        IntentManager.ClearIntents();
        MessageAggregator<string>.Instance.ClearSubscribes();
        MessageAggregator<int>.Instance.ClearSubscribes();
        MessageAggregator<ProjectData>.Instance.ClearSubscribes();
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// GameController.Start calls this. It builds the player but publishes only the credit values,
    /// since projects do not exist until OnGameStart.
    /// </summary>
    public void OnGameReady()
    {
        InitPlayer();
        this.Publish("Credit", _playerModel.Credit + _playerModel.AchieveCredit);
        this.Publish("Bonus", _playerModel.Bonus);
    }

    public void OnGameStart()
    {
        Debug.Log("游戏开始");
        // Creates the projects, then publishes everything and saves.
        InitProjects();
        UpdateView();
    }

    /// <summary>
    /// Reads the static model, so it throws NullReferenceException if called before the first
    /// OnGameReady.
    /// </summary>
    public static int GetPlayerMoney()
    {
        return _playerModel.Money;
    }

    public static PlayerModel GetPlayer()
    {
        return _playerModel;
    }
}
