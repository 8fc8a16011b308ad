/*
 * Drives the network match's screens for one client. Buttons forward to the CakePartyManager set
 * through SetCakePartyManager, and the manager pushes back time, prepare-screen rows, portraits,
 * scores, end rows and this player's cupcakes, saturation and bonus. The button lambdas read
 * cakePartyManager and PlayerOwnerID when clicked, so both must be set before any click. Some
 * lists are indexed in pairs: Descriptions with ReadyMarks, Portraits with ChoosenMarks, and
 * EndRows with WinMarks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

// Интерфейс сетевой партии
public class UICtrl : MonoBehaviour
{
    [SerializeField] private GameObject PrepareScreen, EndScreen, WaitScreen, GameScreen; // Экраны
    [SerializeField] private GameObject VignetteCanvas, Vignette; // Холст и префаб шоколадного пятна
    [SerializeField] private Text TimeLeftText, CupcakesText;
    [SerializeField] private Image SaturationBar;
    [SerializeField] private Slider TimeToPlaySlider; // Длина раунда в секундах (только у хоста)
    [SerializeField] private Button ReadyBtn, ResetBtn, MuteBtn, ExitBtn;

    [SerializeField] private List<Text> Descriptions; // Строки игроков на подготовительном экране
    [SerializeField] private List<GameObject> ReadyMarks; // Отметки готовности
    [SerializeField] private List<Image> Portraits; // Портреты персонажей
    [SerializeField] private List<GameObject> ChoosenMarks; // Отметка своего персонажа
    [SerializeField] private List<Text> PointsRows; // Таблица очков
    [SerializeField] private List<Text> EndRows; // Строки экрана конца раунда
    [SerializeField] private List<GameObject> WinMarks; // Отметки победителей
    [SerializeField] private List<GameObject> BonusIcons; // Иконки бонусов

    private CakePartyManager cakePartyManager;
    /// <summary>
    /// 6 marks a player who joined during a round.
    /// </summary>
    private int PlayerOwnerID;
    /// <summary>
    /// Index of the next free end-screen row.
    /// </summary>
    private int EndRowsCount;

    private void Start()
    {
        // Sends the ID held at click time, not at Start.
        ReadyBtn.onClick.AddListener(() => cakePartyManager.PlayerReadyServerRpc(PlayerOwnerID));
        ResetBtn.onClick.AddListener(() => cakePartyManager.ResetGameSession(true));
        MuteBtn.onClick.AddListener(() => cakePartyManager.MuteMusic());
        ExitBtn.onClick.AddListener(() =>
        {
            // The session is left before the menu scene is loaded.
            cakePartyManager.DisconnectAtAll();
            SceneManager.LoadScene("StartMenu");
        });
    }

    public void SetCakePartyManager(CakePartyManager Manager)
    {
        cakePartyManager = Manager;
    }

    public void SetPlayerOwnerID(int ID)
    {
        PlayerOwnerID = ID;
    }

    // Late joiners (ID 6) keep waiting for the next round.
    public void ActivateUI()
    {
        GameScreen.SetActive(PlayerOwnerID != 6);
        WaitScreen.SetActive(PlayerOwnerID == 6);
    }

    // Скрывает интерфейс у игрока, зашедшего во время раунда
    public void HideUI()
    {
        GameScreen.SetActive(false);
        PrepareScreen.SetActive(false);
        WaitScreen.SetActive(true);
    }

    #region Time
    public int GetTimeToPlay()
    {
        // The slider value is truncated to whole seconds.
        return (int)TimeToPlaySlider.value;
    }

    public void SetTimeToPlay(int Seconds)
    {
        // The slider and the clock are updated together.
        TimeToPlaySlider.value = Seconds;
        SetTimeLeft(Seconds);
    }

    public void SetTimeLeft(int Seconds)
    {
        // Example: 125 seconds gives "2:05"; the "00" format pads single-digit seconds.
        TimeLeftText.text = (Seconds / 60) + ":" + (Seconds % 60).ToString("00");
    }

    // Управление хоста
    public void ActiveTimeToPlaySlider()
    {
        TimeToPlaySlider.gameObject.SetActive(true);
    }

    public void ActiveResetButton()
    {
        ResetBtn.gameObject.SetActive(true);
    }
    #endregion

    #region Prepare screen
    // Hiding the prepare screen begins the round (on the server only).
    public void ShowHidePrepareScreen(bool State)
    {
        PrepareScreen.SetActive(State);
        // This also starts the round.
        if (State == false) { cakePartyManager.BeginTheGame(); }
    }

    public void SetPlayerDescription(int Row, int PlayerNumber, string Name, bool State)
    {
        // The shown number is one-based: player 0 appears as "1. Name".
        Descriptions[Row].text = (PlayerNumber + 1) + ". " + Name;
        Descriptions[Row].gameObject.SetActive(State);
    }

    public void ResetPlayerDescriptions()
    {
        for (int i = 0; i < Descriptions.Count; i++)
        {
            Descriptions[i].gameObject.SetActive(false);
            ReadyMarks[i].SetActive(false);
        }
    }

    public void PlayerReady(int ID, bool State)
    {
        ReadyMarks[ID].SetActive(State);
    }

    // Портрет: свободен (State) или занят; Choosen отмечает свой
    public void CharacterState(int CharacterID, bool State, bool Choosen)
    {
        // Free portraits are white and taken ones are grey at half brightness. Choosen only sets
        // the mark; SetChoosen or ResetCharactersStates clear it.
        Portraits[CharacterID].color = State ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1);
        if (Choosen) { ChoosenMarks[CharacterID].SetActive(true); }
    }

    public void ResetCharactersStates()
    {
        for (int i = 0; i < Portraits.Count; i++)
        {
            Portraits[i].color = Color.white;
            ChoosenMarks[i].SetActive(false);
        }
    }

    public void SetChoosen(int CharacterID, bool State)
    {
        ChoosenMarks[CharacterID].SetActive(State);
    }
    #endregion

    #region Points and end screen
    public void ResetPlayersPointsList(int Count)
    {
        for (int i = 0; i < PointsRows.Count; i++)
        {
            // Example: Count 3 shows rows 0–2 and hides the rest.
            PointsRows[i].gameObject.SetActive(i < Count);
        }
    }

    public void SetPlayerPoints(int Row, int CharacterID, int Points)
    {
        // Shows the CharacterList name for the ID, followed by the points.
        PointsRows[Row].text = (CakePartyManager.CharacterList)CharacterID + ": " + Points;
        PointsRows[Row].gameObject.SetActive(true);
    }

    public void ShowHideEndScreen(bool State)
    {
        EndScreen.SetActive(State);
    }

    // Rows fill in the order the server sends them.
    public void SetPlayersEndData(int CharacterID, string Name, int Points, bool Win)
    {
        // Must be called at most EndRows.Count times between calls to ResetPlayersEndData.
        EndRows[EndRowsCount].text = (CakePartyManager.CharacterList)CharacterID + " " + Name + " " + Points;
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

    #region Player state
    public void SetCupcakes(int Cupcakes)
    {
        CupcakesText.text = Cupcakes.ToString();
    }

    public void SetSaturation(int Saturation)
    {
        // Maps 0..100 to a fill of 0..1; for example, 45 gives 0.45.
        SaturationBar.fillAmount = Saturation / 100f;
    }

    // Шоколадное пятно на экране
    public void ShowVignette()
    {
        // Each hit adds a new splat instance to the canvas.
        Instantiate(Vignette, VignetteCanvas.transform);
    }

    public void SetBonusActive(int BonusID)
    {
        // Only one bonus icon is shown at a time.
        ResetBonuses();
        BonusIcons[BonusID].SetActive(true);
    }

    public void ResetBonuses()
    {
        foreach (GameObject Icon in BonusIcons) { Icon.SetActive(false); }
    }
    #endregion
}
