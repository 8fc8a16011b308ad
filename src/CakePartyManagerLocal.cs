/*
 * Runs a local party round, with each player's data spread over parallel lists that share one
 * index: the player id. Start caches the UI and the spawn positions and must run first.
 * StartGameSession shuffles spawn points, places each player and rebuilds their character models.
 * BeginTheGame starts a once-per-second countdown, and when it reaches zero EndGameSession sends
 * every score to the end screen, flagging the top scorers. ResetGameSession returns to the prepare
 * screen, zeroes the scores and destroys obstacles and the hat.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CakePartyManagerLocal : MonoBehaviour
{
    /// <summary>
    /// StartGameSession reads this by player index, so the scene needs at least as many spawn
    /// points as players.
    /// </summary>
    List<Vector3> SpawnPoints = new List<Vector3>();
    /// <summary>
    /// Index i of PlayersInGame, PlayersPoints and PlayersCharacters describes the same player.
    /// </summary>
    List<PlayerCtrlLocal> PlayersInGame = new List<PlayerCtrlLocal>();
    List<int> PlayersPoints = new List<int>();
    List<int> PlayersCharacters = new List<int>();
    List<bool> PlayersReady = new List<bool>();
    [SerializeField]
    AudioSource Music;
    /// <summary>
    /// The order must match ChibiPrefabs and PuffedPrefabs, because ChangeCharacter indexes both
    /// lists with (int)Character.
    /// </summary>
    public enum CharacterList
    {
        Pinkie, Twilight, Fluttershy, Applejack, Rarity, Rainbow
    }
    [SerializeField]
    List<GameObject> ChibiPrefabs;
    [SerializeField]
    List<GameObject> PuffedPrefabs;
    [SerializeField]
    GameObject ApplejackHat;
    /// <summary>
    /// Holds only the most recently created hat; each Applejack player overwrites it.
    /// </summary>
    HatOfApplejackLocal hatOfApplejack;
    UICtrlLocal PlayerUI;
    int TimeLeft;
    bool isGameStart;

    // Start is called before the first frame update
    void Start()
    {
        PlayerUI = FindObjectOfType<UICtrlLocal>();
        PlayerUI.SetCakePartyManager(this);
        // Needs a scene object named "SpawnPoints"; its children's world positions are captured
        // once.
        Transform SpawnPointParent = GameObject.Find("SpawnPoints").transform;
        for (int i = 0; i < SpawnPointParent.childCount; i++)
        {
            SpawnPoints.Add(SpawnPointParent.GetChild(i).position);
        }
    }
    public int RegistNewPlayer(PlayerCtrlLocal PlayerObject)
    {
        PlayersInGame.Add(PlayerObject);
        // The id is taken after Add, so the first player gets 0 and it matches the index in every
        // list.
        int id = PlayersInGame.Count-1;
        PlayersPoints.Add(0);
        PlayersCharacters.Add(FirstFreeCharacter());
        return id;
    }
    public void StartGameSession()
    {

        ResetPlayersPointsList();
        UpdatePointsData();
        ShowHidePrepareScreen(false);

        //Randomize Spawnpoint
        for (int i = SpawnPoints.Count - 1; i > 0; i--)
        {
            // Fisher–Yates shuffle: the integer Random.Range excludes its maximum, so j falls in
            // 0..i.
            int j = Random.Range(0, i + 1);
            Vector3 temp = SpawnPoints[j];
            SpawnPoints[j] = SpawnPoints[i];
            SpawnPoints[i] = temp;
        }
        // Apply Spawnpoint
        for (int i = 0; i < PlayersInGame.Count; i++)
        {
            PlayersInGame[i].SetPlayerPosition(SpawnPoints[i]);
            // The stored character is a plain int cast back to the enum to choose prefabs.
            ChangeCharacter((CharacterList)PlayersCharacters[i],PlayersInGame[i]);     
        }
    }
    public void BeginTheGame()
    {
        TimeLeft = PlayerUI.GetTimeToPlay();
        PlayerUI.SetTimeToPlay(TimeLeft);

        // Started by name so ResetGameSession can stop it by the same name.
        StartCoroutine("TimeLeftCounter");
        foreach (PlayerCtrlLocal P in PlayersInGame)
        {
            P.ActivatePlayer(false);
        }
        isGameStart = true;
        GetComponent<AudioSource>().Play();
    }
    void EndGameSession()
    {
        foreach (PlayerCtrlLocal Player in PlayersInGame)
        {
            Player.ActivatePlayer(true);
        }
        // Starting at 0 means all-zero scores make every player a winner; ties also all win, e.g.
        // points [3,5,5] flag players 2 and 3.
        int MaxValue = 0;
        for (int i = 0; i < PlayersPoints.Count; i++)
        {
            if (PlayersPoints[i] > MaxValue)
                MaxValue = PlayersPoints[i];
        }
        for (int i = 0; i < PlayersPoints.Count; i++)
        {
            if (PlayersPoints[i] == MaxValue)
                EndGame(PlayersCharacters[i], "Игрок "+ (i+1) , PlayersPoints[i], true);
            else
                EndGame(PlayersCharacters[i], "Игрок " + (i + 1), PlayersPoints[i]);
        }
        GetComponent<AudioSource>().Stop();
    }
    public void ResetGameSession(bool endGame = false)
    {
        if (endGame)
        {
            // Stopping first keeps a running countdown from later calling EndGameSession on the
            // reset round.
            StopCoroutine("TimeLeftCounter");
            TimeLeft = 0;
            GetComponent<AudioSource>().Stop();
        }
       
        ShowHidePrepareScreen(true);
        PlayerUI.ResetCharacterSelection();
        if (hatOfApplejack != null)
            DeleteHatOfApplejack();

        for (int i = 0; i < PlayersInGame.Count; i++)
        {
            PlayersPoints[i] = 0;
        }
        RemoveObstacles();
        isGameStart = false;
    }
    public void AddNewPlayer(PlayerCtrlLocal PlayerCtrlLocal)
    {
        PlayersInGame.Add(PlayerCtrlLocal);
        PlayersPoints.Add(0);
        PlayersCharacters.Add(FirstFreeCharacter());
    }
    int FirstFreeCharacter()
    {
        // Each time the candidate is found already taken it is increased and the scan restarts (j
        // = -1 becomes 0 after j++). Example [0,2,1]: the candidate goes 0→1→2→3, and 3 is
        // returned.
        int i = 0;
        for (int j = 0; j < PlayersCharacters.Count; j++)
        {
            if (i == PlayersCharacters[j])
            {
               i++;
               j = -1;      
            }
        }
        return i;
    }
    void UpdatePointsData()
    {
        // The UI list is rebuilt at the current player count, then every entry is filled.
        PlayerUI.ResetPlayersPointsList(PlayersPoints.Count);
         for(int i =0;i < PlayersPoints.Count; i++)
             PlayerUI.SetPlayerPoints(i, PlayersCharacters[i], PlayersPoints[i]);
    }
    void RemoveObstacles()
    {
        var allObstacles = GameObject.FindGameObjectsWithTag("Obstacle");
        foreach (var item in allObstacles)
        {
            Destroy(item);
        }
    }
    public void MuteMusic()
    {
        Music.mute = !Music.mute;
    }
    void EndGame( int CharacterID ,string Name, int Points ,bool Win = false)
    {
        PlayerUI.ShowHideEndScreen(true);
        PlayerUI.SetPlayersEndData(CharacterID, Name, Points, Win);
    }
    void UpdateTimeLeft(int TimeLeftValue)
    {
        PlayerUI.SetTimeLeft(TimeLeftValue);
    }
    void DeleteHatOfApplejack()
    {
        Destroy(hatOfApplejack.gameObject);
    }
    void ShowHidePrepareScreen(bool State)
    {
        PlayerUI.ShowHidePrepareScreen(State);
        PlayerUI.ShowHideEndScreen(false);
        // Whatever State is, the end screen is hidden and its data cleared.
        PlayerUI.ResetPlayersEndData();
    }
    void ResetPlayersPointsList()
    {
        PlayerUI.ResetPlayersPointsList(PlayersPoints.Count);
    }
    public void AddPointsToPlayer(int ID, int Points)
    {
        // ID must be a registered player's index; the UI is refreshed at once.
        PlayersPoints[ID] += Points;
        UpdatePointsData();
    }
    public void ChangePrepareCharacter(int ID, int CharacterID)
    {
        // Only stored here; the models change at the next StartGameSession.
        PlayersCharacters[ID] = CharacterID;
    }
    void ChangeCharacter(CharacterList Character, PlayerCtrlLocal PlayerCtrlLocal)
    {
        // Child 0 holds the chibi model and child 1 the puffed one; the first grandchild of each
        // is replaced.
        Transform SquishCtrl = PlayerCtrlLocal.transform;
        Destroy(SquishCtrl.GetChild(0).GetChild(0).gameObject);
        Destroy(SquishCtrl.GetChild(1).GetChild(0).gameObject);

        Instantiate<GameObject>(ChibiPrefabs[(int)Character], SquishCtrl.GetChild(0));
        // The player starts with the chibi shown and the puffed model hidden, matching the
        // Deflated call.
        SquishCtrl.GetChild(0).gameObject.SetActive(true);

        Instantiate<GameObject>(PuffedPrefabs[(int)Character], SquishCtrl.GetChild(1));
        SquishCtrl.GetChild(1).gameObject.SetActive(false);
        SquishCtrl.GetComponent<PlayerCtrlLocal>().Deflated();

        if(Character == CharacterList.Applejack)
        {
            hatOfApplejack = Instantiate<GameObject>(ApplejackHat).GetComponent<HatOfApplejackLocal>();
            hatOfApplejack.SetToPlayerOwner(SquishCtrl);
        }

    }

    public void MakeHitToHat(Vector3 HitPosition)
    {
        // Needs a hat to exist, which happens only after an Applejack player was set up.
        hatOfApplejack.MakeHit(HitPosition);
    }

    public void ThrowHatAccidently()
    {
        // Each axis is -1, 0 or 1, giving a diagonal or axis torque scaled by 5000 to 29000; it
        // can also be zero.
        Vector3 throwTorque = new Vector3(Random.Range(-1, 2), Random.Range(-1, 2), Random.Range(-1, 2)) * Random.Range(5, 30) * 1000 ;
        // Each component is -1, 0 or 1, so the direction can be the zero vector.
        Vector3 throwDirection = new Vector3(Random.Range(-1, 2), Random.Range(-1, 2), Random.Range(-1, 2));
        hatOfApplejack.ThrowHatAway(hatOfApplejack.transform.position, throwDirection ,throwTorque);
    }
    IEnumerator TimeLeftCounter()
    {
        while (TimeLeft > 0)
        {
            // With TimeLeft 3 the UI shows 3, 2, 1 a second apart, then 0, and EndGameSession runs
            // after three seconds. A start value of 0 or less skips the loop and never ends the
            // session.
            UpdateTimeLeft(TimeLeft);
            yield return new WaitForSeconds(1f);
            TimeLeft--;
            if (TimeLeft <= 0)
            {
                UpdateTimeLeft(TimeLeft);
                EndGameSession();
            } 
        }
    }
}
