/*
 * Exercises the StartMenu scene through StartMenuUI's buttons and input fields, reading its
 * private screen objects by reflection and checking the state left in the authentication, lobby,
 * relay and netcode services. Each test starts with Fixture.Load, which resets the engine. A
 * second player in the same process is played by loading StartMenu again and using the menu a
 * second time. Lobbies are found by querying for the data key the host writes, so a public lobby
 * is found and a private one is not.
 */
using System.Reflection;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs M1–M7: scene "StartMenu" through StartMenuUI's own buttons and fields.
public class MenuTests
{
    /// <summary>
    /// Reads a private instance field of the scene's StartMenuUI by name; a wrong name gives a null
    /// FieldInfo, and the read then throws.
    /// </summary>
    static T Field<T>(string field) => (T)typeof(StartMenuUI)
        .GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Object.FindObjectOfType<StartMenuUI>());
    static GameObject Screen(string field) => Field<GameObject>(field);

    /// <summary>
    /// Queries all lobbies and returns the first whose data holds the key, or null when none does.
    /// </summary>
    static Lobby HostedLobby(string key) => LobbyService.Instance.QueryLobbiesAsync().Result.Results.Find(l => l.Data.ContainsKey(key));

    [Fact]
    public void NameGetsSuffixAndBadNamesAreCleared()
    {
        Fixture.Load("StartMenu");
        // A fresh menu fills the name field with Player_ followed by three digits.
        Assert.Matches(@"^Player_\d{3}$", Scenes.Field("NameIF").text);
        // Setting the text fires onValueChanged, so the menu's check runs at once: a leading digit
        // or Cyrillic letters clear the field, while Bob_1 is kept.
        Scenes.Field("NameIF").text = "1abc";
        Assert.Equal("", Scenes.Field("NameIF").text);
        Scenes.Field("NameIF").text = "Имя";
        Assert.Equal("", Scenes.Field("NameIF").text);
        Scenes.Field("NameIF").text = "Bob_1";
        Assert.Equal("Bob_1", Scenes.Field("NameIF").text);
    }

    [Fact]
    public void LocalButtonLoadsLocalGameAndEscapeHidesLoading()
    {
        Fixture.Load("StartMenu");
        var loading = Screen("LoadScreen");
        loading.SetActive(true);
        // Escape is read on the next frame and hides the loading screen.
        Input.SetKey(KeyCode.Escape, true);
        Engine.Frame();
        Assert.False(loading.activeSelf);

        // A single click on LocalBtn both shows the loading screen and loads MainGameLocal.
        Scenes.Click("LocalBtn");
        Assert.True(loading.activeSelf);
        Assert.Equal("MainGameLocal", SceneManager.GetActiveScene().name);
        Assert.NotNull(Object.FindObjectOfType<CakePartyManagerLocal>());
    }

    [Fact]
    public void SignInUsesTheNameAndReloadSignsInAgain()
    {
        Fixture.Load("StartMenu");
        Scenes.Field("NameIF").text = "Alice";
        Scenes.Click("NetBtn");
        // NetBtn signs in with the typed name as the profile and logs a line containing ": ", and
        // the loading screen is hidden afterwards.
        Assert.True(AuthenticationService.Instance.IsSignedIn);
        Assert.Equal("Alice", AuthenticationService.Instance.Profile);
        Assert.Contains(Debug.Lines, l => l.Contains(": "));
        Assert.False(Screen("LoadScreen").activeSelf);

        Scenes.Field("NameIF").text = "Carol";
        // ReloadBtn signs in again, now under the new name.
        Scenes.Click("ReloadBtn");
        Assert.True(AuthenticationService.Instance.IsSignedIn);
        Assert.Equal("Carol", AuthenticationService.Instance.Profile);

        // A failed sign-in shows the network error and hides the loading screen
        Fixture.Load("StartMenu");
        // With StandInState.Offline set, the sign-in fails, so ErrorNet is shown and the loading
        // screen is hidden.
        StandInState.Offline = true;
        Scenes.Click("NetBtn");
        Assert.True(Screen("ErrorNet").activeSelf);
        Assert.False(Screen("LoadScreen").activeSelf);
    }

    [Fact]
    public void PublicHostKeepsJoinCodeInLobbyAndQuickJoinFindsIt()
    {
        Fixture.Load("StartMenu");
        Scenes.Click("CreateLobbyBtn");
        // A public lobby stores the relay join code under the key BCP, and joining with that code
        // must reach the host's own allocation.
        var lobby = HostedLobby("BCP");
        Assert.False(lobby.IsPrivate);
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        var hostAllocation = NetworkManager.Singleton.GetComponent<UnityTransport>().RelayServerData.AllocationId;
        Assert.Equal(hostAllocation, RelayService.Instance.JoinAllocationAsync(lobby.Data["BCP"].Value).Result.AllocationId);

        // A second player in the same process quick-joins that lobby and its relay.
        SceneManager.LoadScene("StartMenu");
        // The frame lets the new menu start before JoinLobbyBtn is clicked; quick join then finds
        // the public lobby and starts a client only, on the host's relay allocation.
        Engine.Frame();
        Scenes.Click("JoinLobbyBtn");
        Assert.True(NetworkManager.Singleton.IsClient);
        Assert.False(NetworkManager.Singleton.IsServer);
        Assert.Equal(hostAllocation, NetworkManager.Singleton.GetComponent<UnityTransport>().RelayServerData.AllocationId);
    }

    [Fact]
    public void QuickJoinWithNoOpenLobbyShowsErrorNoLobby()
    {
        Fixture.Load("StartMenu");
        // With no lobby created, quick join shows ErrorNoLobby instead of the network error and
        // starts no client.
        Scenes.Click("JoinLobbyBtn");
        Assert.True(Screen("ErrorNoLobby").activeSelf);
        Assert.False(Screen("ErrorNet").activeSelf);
        Assert.False(NetworkManager.Singleton.IsClient);
    }

    [Fact]
    public void PrivateHostShowsCodeCopiesItPingsLobbyAndStarts()
    {
        Fixture.Load("StartMenu");
        Scenes.Click("CreatePrivateLobbyBtn");
        var lobby = Field<Lobby>("hostLobby");
        Assert.True(lobby.IsPrivate);
        // A private lobby stores its code under the key BCPp and does not appear in queries.
        Assert.Null(HostedLobby("BCPp"));
        Assert.True(Screen("CreatePrivateLobbyScreen").activeSelf);
        Assert.Equal(lobby.LobbyCode, Scenes.Field("JoinCodeTxt").text);
        // CoppyBtn copies the lobby code to the system clipboard.
        Scenes.Click("CoppyBtn");
        Assert.Equal(lobby.LobbyCode, GUIUtility.systemCopyBuffer);

        // No heartbeat is sent by 14.9 s, and two are sent by 30.1 s, which is one every 15 s.
        Engine.Run(14.9f);
        Assert.Equal(0, lobby.HeartbeatCount);
        Engine.Run(15.2f);
        Assert.Equal(2, lobby.HeartbeatCount);

        Scenes.Click("StartGameBtn");
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void JoinByCodeStartsClientOnHostRelayAndWrongCodeShowsError()
    {
        Fixture.Load("StartMenu");
        Scenes.Click("CreatePrivateLobbyBtn");
        string code = Scenes.Field("JoinCodeTxt").text;
        var hostAllocation = NetworkManager.Singleton.GetComponent<UnityTransport>().RelayServerData.AllocationId;

        SceneManager.LoadScene("StartMenu");
        Engine.Frame();

        // A lobby whose relay allocation is gone shows the error and hides the loading screen
        var options = new CreateLobbyOptions { IsPrivate = true, Data = new() { { "BCPp", new DataObject(DataObject.VisibilityOptions.Member, "GONE00") } } };
        // This private lobby's BCPp entry names a relay code that has no allocation, so joining it
        // must show ErrorMessage and hide the loading screen.
        Scenes.Field("JoinCodeIF").text = LobbyService.Instance.CreateLobbyAsync("Old", 6, options).Result.LobbyCode;
        Scenes.Click("JoinPrivateLobbyBtn");
        Assert.True(Screen("ErrorMessage").activeSelf);
        Assert.False(Screen("LoadScreen").activeSelf);
        Screen("ErrorMessage").SetActive(false);

        // An unknown lobby code also shows ErrorMessage and starts no client.
        Scenes.Field("JoinCodeIF").text = "WRONG1";
        Scenes.Click("JoinPrivateLobbyBtn");
        Assert.True(Screen("ErrorMessage").activeSelf);
        Assert.False(NetworkManager.Singleton.IsClient);

        // The host's real code starts a client on the host's relay allocation.
        Scenes.Field("JoinCodeIF").text = code;
        Scenes.Click("JoinPrivateLobbyBtn");
        Assert.True(NetworkManager.Singleton.IsClient);
        Assert.Equal(hostAllocation, NetworkManager.Singleton.GetComponent<UnityTransport>().RelayServerData.AllocationId);
    }
}
