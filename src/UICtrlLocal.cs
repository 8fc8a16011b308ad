/*
 * Runs the one screen shared by a local match: the prepare and end screens, the round timer, a
 * character dropdown per player, and a panel per player ID with children named "Cupcakes",
 * "Saturation" and "Bonuses". Controls forward to the CakePartyManagerLocal set through
 * SetCakePartyManager. PlayerCtrlLocal calls the per-ID methods with the ID the manager gave it,
 * so PlayerPanels must be ordered by that ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Экран локальной партии: общий для всех игроков, у каждого своя панель (кексики, сытость, бонус)
public class UICtrlLocal : MonoBehaviour
{
    [SerializeField] private GameObject PrepareScreen, EndScreen; // Экраны
    [SerializeField] private GameObject Vignette; // Префаб шоколадного пятна
    [SerializeField] private Text TimeLeftText;
    [SerializeField] private Slider TimeToPlaySlider; // Длина раунда в секундах
    [SerializeField] private Button StartBtn, ResetBtn, MuteBtn;
    [SerializeField] private List<Dropdown> CharacterChoice; // Выбор персонажа, по игроку
    [SerializeField] private List<Transform> PlayerPanels; // Панели игроков: "Cupcakes", "Saturation", "Bonuses"
    [SerializeField] private List<Text> PointsRows, EndRows; // Таблица очков и строки конца раунда
    [SerializeField] private List<GameObject> WinMarks; // Отметки победителей

    private CakePartyManagerLocal cakePartyManager;
    private int EndRowsCount;

    private void Start()
    {
        for (int i = 0; i < CharacterChoice.Count; i++)
        {
            // A copy per iteration; a lambda capturing i itself would see its final value,
            // CharacterChoice.Count.
            int ID = i;
            // Character is the index of the option chosen in the dropdown.
            CharacterChoice[i].onValueChanged.AddListener(Character => cakePartyManager.ChangePrepareCharacter(ID, Character));
        }
        StartBtn.onClick.AddListener(() => cakePartyManager.StartGameSession());
        ResetBtn.onClick.AddListener(() => cakePartyManager.ResetGameSession(true));
        MuteBtn.onClick.AddListener(() => cakePartyManager.MuteMusic());
    }

    public void SetCakePartyManager(CakePartyManagerLocal Manager)
    {
        cakePartyManager = Manager;
    }

    #region Time
    public int GetTimeToPlay()
    {
        // The slider value is truncated to whole seconds.
        return (int)TimeToPlaySlider.value;
    }

    public void SetTimeToPlay(int Seconds)
    {
        TimeToPlaySlider.value = Seconds;
        SetTimeLeft(Seconds);
    }

    public void SetTimeLeft(int Seconds)
    {
        // Example: 125 seconds gives "2:05".
        TimeLeftText.text = (Seconds / 60) + ":" + (Seconds % 60).ToString("00");
    }
    #endregion

    #region Prepare screen
    // Hiding the prepare screen begins the round; showing it stops the players, as on the online screen.
    public void ShowHidePrepareScreen(bool State)
    {
        PrepareScreen.SetActive(State);
        if (State == false)
        {
            cakePartyManager.BeginTheGame();
            return;
        }
        // Stops every local player in the scene, which also resets their stock and panels.
        foreach (PlayerCtrlLocal Player in FindObjectsOfType<PlayerCtrlLocal>())
            Player.ActivatePlayer(true);
    }

    // Each player's choice goes back to its first character (the player's number); the dropdown tells the manager.
    public void ResetCharacterSelection()
    {
        for (int i = 0; i < CharacterChoice.Count; i++)
            CharacterChoice[i].value = i;
    }
    #endregion

    #region Points and end screen
    public void ResetPlayersPointsList(int Count)
    {
        for (int i = 0; i < PointsRows.Count; i++)
            PointsRows[i].gameObject.SetActive(i < Count);
    }

    public void SetPlayerPoints(int Row, int CharacterID, int Points)
    {
        // Shows the CharacterList name for the ID, followed by the points.
        PointsRows[Row].text = (CakePartyManagerLocal.CharacterList)CharacterID + ": " + Points;
        PointsRows[Row].gameObject.SetActive(true);
    }

    public void ShowHideEndScreen(bool State)
    {
        EndScreen.SetActive(State);
    }

    public void SetPlayersEndData(int CharacterID, string Name, int Points, bool Win)
    {
        // Each call takes the next row; it must be called at most EndRows.Count times between
        // resets.
        EndRows[EndRowsCount].text = (CakePartyManagerLocal.CharacterList)CharacterID + " " + Name + " " + Points;
        EndRows[EndRowsCount].gameObject.SetActive(true);
        WinMarks[EndRowsCount].SetActive(Win);
        EndRowsCount++;
    }

    public void ResetPlayersEndData()
    {
        for (int i = 0; i < EndRows.Count; i++)
        {
            EndRows[i].gameObject.SetActive(false);
            WinMarks[i].SetActive(false);
        }
        EndRowsCount = 0;
    }
    #endregion

    #region Player state (per player ID)
    public void SetCupcakes(int ID, int Cupcakes)
    {
        // The child is found by name on each call, so the panel's child must keep the name
        // "Cupcakes".
        PlayerPanels[ID].Find("Cupcakes").GetComponent<Text>().text = Cupcakes.ToString();
    }

    public void SetSaturation(int ID, int Saturation)
    {
        PlayerPanels[ID].Find("Saturation").GetComponent<Image>().fillAmount = Saturation / 100f;
    }

    // Шоколадное пятно на панели игрока
    public void ShowVignette(int ID)
    {
        // Parented to that player's panel, so the splat covers only that player's part of the
        // screen.
        Instantiate(Vignette, PlayerPanels[ID]);
    }

    public void SetBonusActive(int ID, int BonusID)
    {
        ResetBonuses(ID);
        // BonusID is used as a child index under "Bonuses", so the icon order must follow the
        // Bonus numbering used by TakeBonus.
        PlayerPanels[ID].Find("Bonuses").GetChild(BonusID).gameObject.SetActive(true);
    }

    public void ResetBonuses(int ID)
    {
        // Enumerating a Transform yields its direct children, the icons.
        foreach (Transform Icon in PlayerPanels[ID].Find("Bonuses")) { Icon.gameObject.SetActive(false); }
    }
    #endregion
}
