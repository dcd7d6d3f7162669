/*
 * Forwards UI button actions from the scene to the GameManager singleton. Each public method maps
 * one button to one manager call, and the trade and round buttons fix the TradeType or OptionType
 * argument. Start hands the six dialog views to the manager and then calls OnGameReady, so the
 * manager can show those dialogs from then on.
 */
using Fs.Framework.UI;
using UnityEngine;

public class GameController : MonoBehaviour
{
    public FsView NotifyDialog;
    public FsView PaymentDialog;
    public FsView DebitDialog;
    public FsView GameOverDialog;
    public FsView SpecialNotifyDialog;
    public FsView MailDialog;

    /// <summary>
    /// The dialog fields must be assigned in the Inspector. OnGameReady comes last because it
    /// builds the player, and later manager calls show these dialogs.
    /// </summary>
    private void Start()
    {
        GameManager.Instance.NotifyDialog = NotifyDialog;
        GameManager.Instance.PaymentDialog = PaymentDialog;
        GameManager.Instance.DebitDialog = DebitDialog;
        GameManager.Instance.GameOverDialog = GameOverDialog;
        GameManager.Instance.SpecialNotifyDialog = SpecialNotifyDialog;
        GameManager.Instance.MailDialog = MailDialog;
        GameManager.Instance.OnGameReady();
    }

    public void OptionA()
    {
        GameManager.Instance.OptionA();
    }

    public void OptionB()
    {
        GameManager.Instance.OptionB();
    }

    public void TradeIn()
    {
        GameManager.Instance.Trade(TradeType.Buy);
    }

    public void TradeOut()
    {
        GameManager.Instance.Trade(TradeType.Sell);
    }

    public void StartGame()
    {
        GameManager.Instance.OnGameStart();
    }

    public void Visit()
    {
        GameManager.Instance.NextRound(OptionType.Visit);
    }

    public void Sleep()
    {
        GameManager.Instance.NextRound(OptionType.Sleep);
    }

    public void Lottery()
    {
        GameManager.Instance.NextRound(OptionType.Lottery);
    }

    public void CheckEvent()
    {
        GameManager.Instance.CheckEvent();
    }

    /// <summary>
    /// Restarting reloads scene 0 through OnGameRestart, so this Start runs again and the player is
    /// rebuilt.
    /// </summary>
    public void ExitGame()
    {
        GameManager.Instance.OnGameRestart();
    }

    public void UpdateView()
    {
        GameManager.Instance.UpdateView();
    }

    public void Pay()
    {
        GameManager.Instance.PayDebit();
    }

    public void Debit()
    {
        GameManager.Instance.MakeDebit();
    }

    public void Loan()
    {
        GameManager.Instance.ShowLoanDialog();
    }
}
