/*
 * Runs the main menu, wiring buttons either to local play or to Unity Gaming Services multiplayer.
 * Online play first initializes services under a profile named from the name field and signs in
 * anonymously. Hosting creates a Relay allocation, stores its join code in lobby data, creates a
 * lobby, points the UnityTransport at the relay and starts a host. Joining finds a lobby by quick
 * join or by lobby code, reads the relay code from its data and starts a client. While a lobby is
 * hosted, Update sends a heartbeat ping every 15 seconds. The load screen is shown before each
 * async step and hidden on failure alongside an error panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Networking.Transport.Relay;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using TMPro;
using System.Text.RegularExpressions;

public class StartMenuUI : NetworkBehaviour
{
    [SerializeField] private AudioSource ButtonClick;
    [SerializeField] private AudioSource Selected;
    [SerializeField] private GameObject LoadScreen;
    [SerializeField] private GameObject CreatePrivateLobbyScreen;
    [SerializeField] private GameObject ErrorMessage;
    [SerializeField] private GameObject ErrorNoLobby;
    [SerializeField] private GameObject ErrorNet;

    [SerializeField] private Button LocalBtn;
    [SerializeField] private Button NetBtn;
    [SerializeField] private Button ReloadBtn;
    [SerializeField] private Button CreateLobbyBtn;
    [SerializeField] private Button CreatePrivateLobbyBtn;
    [SerializeField] private Button JoinLobbyBtn;
    [SerializeField] private Button JoinPrivateLobbyBtn;
    [SerializeField] private Button CoppyBtn;
    [SerializeField] private Button StartGameBtn;
    [SerializeField] private TMP_InputField NameIF;
    [SerializeField] private TMP_InputField JoinCodeIF;
    [SerializeField] private TMP_InputField JoinCodeTxt;
    /// <summary>
    /// Stays null until this instance creates a lobby; once it is set, Update starts sending
    /// heartbeats.
    /// </summary>
    private Lobby hostLobby;
    /// <summary>
    /// Seconds left until the next heartbeat ping; it is reset to 15 after each ping.
    /// </summary>
    private float heartBeat = 15;
    void Start()
    {
        // Int Random.Range excludes its upper bound, so the suffix runs from 100 to 998; for
        // example "Player" becomes "Player_457". The listener is added afterwards, so this change
        // is not filtered.
        NameIF.text += "_"  +Random.Range(100,999).ToString();
        NameIF.onValueChanged.AddListener(delegate{
        string text = NameIF.text;
            if (text != "")
            {

            // The whole field is cleared if the first character is a digit or if any character
            // falls outside the Basic Latin block. For example, "9abc" becomes empty. The text is
            // later passed to SetProfile and used as a GameObject name.
            if (char.IsDigit(text[0])||Regex.IsMatch(text,@"\P{IsBasicLatin}"))
            {
                NameIF.text = "";
            }
            }
        });
        // Local play loads its scene directly, without services or networking.
        LocalBtn.onClick.AddListener(()=>{
            LoadScreen.SetActive(true);
            SceneManager.LoadScene("MainGameLocal");
            });
        NetBtn.onClick.AddListener(()=>{
            LoadScreen.SetActive(true);
            // Authenticate hides the load screen once sign-in finishes or fails.
            Authenticate();
            });
        ReloadBtn.onClick.AddListener(()=>{
            ReAuthenticate();
            });

        CreateLobbyBtn.onClick.AddListener(()=>{
            LoadScreen.SetActive(true);
            CreateLobby();
            });
        CreatePrivateLobbyBtn.onClick.AddListener(()=>{
            LoadScreen.SetActive(true);
            CreatePrivateLobby();
            });
        CoppyBtn.onClick.AddListener(()=>{
            // Copies the lobby code that CreatePrivateLobby wrote into this field.
            GUIUtility.systemCopyBuffer = JoinCodeTxt.text;
            });

        StartGameBtn.onClick.AddListener(()=>{
            StartGame();
            });

        JoinLobbyBtn.onClick.AddListener(()=>{
            LoadScreen.SetActive(true);
            JoinFirstLobby();
            });

        JoinPrivateLobbyBtn.onClick.AddListener(()=>{
            LoadScreen.SetActive(true);
            JoinPrivateLobby(JoinCodeIF.text);
            });

    }

    // Update is called once per frame
    void Update()
    {
        LobbyHeartBeat();
        // Escape lets the user dismiss the load screen even while an async call is still pending.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            LoadScreen.SetActive(false);
        }

    }

    /// <summary>
    /// Called every frame as async void, but it only awaits when the countdown runs out; at 60 fps
    /// that is about every 900 frames.
    /// </summary>
    private  async void LobbyHeartBeat()
    {
        if (hostLobby != null)
        {
            heartBeat -= Time.deltaTime;
            if (heartBeat < 0)
            {
                heartBeat = 15;
                await LobbyService.Instance.SendHeartbeatPingAsync(hostLobby.Id);
            }
        }
    }
    private async void ReAuthenticate()
    {
        LoadScreen.SetActive(true);

        try
        {
            // Clears stored credentials first, so the next sign-in can use the profile from the
            // possibly edited name field.
            AuthenticationService.Instance.SignOut(true);
            var initializationOptions = new InitializationOptions();
            initializationOptions.SetProfile(NameIF.text);
            await UnityServices.InitializeAsync(initializationOptions);
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
            LoadScreen.SetActive(false);
        }
        catch (RequestFailedException e)
        {
            ErrorNet.SetActive(true);
            LoadScreen.SetActive(false);

            Debug.Log(e);
        }
    }
    

    private async void Authenticate()
    {

        try
        {
            // Skips initialization when services are already up, so pressing the online button
            // again does not sign in twice.
            if (UnityServices.State != ServicesInitializationState.Initialized)
            {
            var initializationOptions = new InitializationOptions();
            initializationOptions.SetProfile(NameIF.text);
            await UnityServices.InitializeAsync(initializationOptions);
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
            }
            LoadScreen.SetActive(false);
        }
        catch (RequestFailedException e)
        {
            ErrorNet.SetActive(true);
            LoadScreen.SetActive(false);

            Debug.Log(e);
        }
         // Runs after the try block whatever its outcome, and only logs each region id and
         // description.
         var
         regions = await Relay.Instance.ListRegionsAsync();
         foreach (var region in regions)
        {
             print($"{region.Id}: {region.Description}");
        }
    }
    private async void CreateLobby()
    {

        try
        {


        Allocation allocation = await RelayService.Instance.CreateAllocationAsync(maxConnections:6, region:"");
        string JoinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
        


        // Member visibility means only players inside the lobby can read the relay join code.
        // JoinFirstLobby reads the same "BCP" key.
        CreateLobbyOptions lobbyOptions = new CreateLobbyOptions
        {

            Data = new Dictionary<string, DataObject>
            {
                { "BCP" , new DataObject(
                    visibility: DataObject.VisibilityOptions.Member,
                    value:JoinCode)
                }
            },
        };
        QueryResponse queryResponse =  await LobbyService.Instance.QueryLobbiesAsync();
        // The name joins the time since startup with the number of lobbies the query returned, for
        // example "BCP(12.5)3". The lobby holds at most 6 players.
        hostLobby = await LobbyService.Instance.CreateLobbyAsync("BCP("+Time.realtimeSinceStartup+")"+queryResponse.Results.Count.ToString(), 6, lobbyOptions);

        // new GameObject creates an object named "Name" at the scene root, and Instantiate clones
        // it under the NetworkManager; only the clone is renamed to the player name.
        Instantiate(new GameObject("Name"), NetworkManager.Singleton.transform).name = NameIF.text;

        // "wss" selects a secure WebSocket relay connection. The transport must be configured
        // before StartHost.
        RelayServerData relayServerData = new RelayServerData(allocation,"wss");
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);
        NetworkManager.Singleton.StartHost();
        // A public host goes straight to the game scene, while a private host waits for
        // StartGameBtn.
        StartGame();
        }
        catch (RequestFailedException e)
        {
            ErrorNet.SetActive(true);
            LoadScreen.SetActive(false);

            Debug.Log(e);
        }





    }

    private async void CreatePrivateLobby()
    {
        try
        {
        Allocation allocation= await RelayService.Instance.CreateAllocationAsync(6);
        string JoinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
        CreateLobbyOptions lobbyOptions = new CreateLobbyOptions
        {
            IsPrivate = true,
            Data = new Dictionary<string, DataObject>
            {

                { "BCPp" , new DataObject(
                    visibility: DataObject.VisibilityOptions.Member,
                    value:JoinCode)
                }
                
            },
        };
        QueryResponse queryResponse =  await LobbyService.Instance.QueryLobbiesAsync();
        Lobby lobby = await LobbyService.Instance.CreateLobbyAsync("BCPp("+Time.realtimeSinceStartup+")"+queryResponse.Results.Count.ToString(), 6, lobbyOptions);
        hostLobby = lobby;
        Instantiate(new GameObject("Name"), NetworkManager.Singleton.transform).name = NameIF.text;
        RelayServerData relayServerData = new RelayServerData(allocation,"wss");
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);
        NetworkManager.Singleton.StartHost();
        LoadScreen.SetActive(false);
        CreatePrivateLobbyScreen.SetActive(true);
        // Shows the lobby code, not the relay join code, since joiners look up the lobby first.
        JoinCodeTxt.text = lobby.LobbyCode;
        }
        catch (RequestFailedException e)
        {
            ErrorNet.SetActive(true);
            LoadScreen.SetActive(false);

            Debug.Log(e);
        }
    }
    private async void JoinFirstLobby()
    {
        try
        {
            // Quick join picks an open lobby that the service can return, which excludes private
            // ones, so the relay code is read from the public "BCP" key.
            Lobby lobby = await LobbyService.Instance.QuickJoinLobbyAsync();
            JoinAllocation allocation = await RelayService.Instance.JoinAllocationAsync(lobby.Data["BCP"].Value);
        Instantiate(new GameObject("Name"), NetworkManager.Singleton.transform).name = NameIF.text;
            RelayServerData relayServerData = new RelayServerData(allocation,"wss");
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);
            NetworkManager.Singleton.StartClient();
            
            
        }
        catch (RequestFailedException e)
        {
            // The code maps error code 16006 to the no-lobby panel and every other failure to the
            // general network error.
            if (e.ErrorCode == 16006)
            {

            ErrorNoLobby.SetActive(true);
            }
            else 
            {
            ErrorNet.SetActive(true);
            }
            LoadScreen.SetActive(false);

            Debug.Log(e);
        }

    }
    private async void JoinPrivateLobby(string JoinCode)
    {
        try
        {
            // JoinCode here is the lobby code the user typed; the relay code comes from the
            // lobby's "BCPp" data.
            Lobby lobby = await LobbyService.Instance.JoinLobbyByCodeAsync(JoinCode);
            JoinAllocation allocation = await RelayService.Instance.JoinAllocationAsync(lobby.Data["BCPp"].Value);
        Instantiate(new GameObject("Name"), NetworkManager.Singleton.transform).name = NameIF.text;
            RelayServerData relayServerData = new RelayServerData(allocation,"wss");
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);
            NetworkManager.Singleton.StartClient();
 
        }
        catch (RequestFailedException e)
        {
            Debug.Log(e);
            LoadScreen.SetActive(false);
            ErrorMessage.SetActive(true);
        }
    }
    /// <summary>
    /// Only the host loads the scene, through the network scene manager, which also moves connected
    /// clients into it. On a client this does nothing.
    /// </summary>
    void StartGame()
    {
        if (IsServer)
        {
            LoadScreen.SetActive(true);
            NetworkManager.SceneManager.LoadScene("MainGame", LoadSceneMode.Single);
        }
    }

}
