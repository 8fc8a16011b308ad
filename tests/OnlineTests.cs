/*
 * Checks the hosted MainGame round. Fixture.Host makes the test process the host, and remote
 * clients are added with ConnectClient; they act only through server RPCs delivered on the host.
 * The tests read private lists and fields of CakePartyManager and UICtrl by reflection, drive the
 * host with the mouse, keys and UI buttons, and step time with Engine.Run so that each check falls
 * just before or after a rule applies. Players are added with Join before StartRound, which
 * readies the remote clients by RPC and then clicks the host's ReadyBtn.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Scene MainGame hosted from the menu; remote clients exist as their player objects on the host.
public class OnlineTests
{
    static NetworkManager Net => NetworkManager.Singleton;
    static CakePartyManager Manager => Object.FindObjectOfType<CakePartyManager>();
    /// <summary>
    /// GetField with NonPublic on the runtime type finds private fields declared on that type but
    /// not those of its base classes; a wrong name throws.
    /// </summary>
    static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    static T UI<T>(string field) => Get<T>(Object.FindObjectOfType<UICtrl>(), field);
    static List<T> List<T>(string field) => Get<List<T>>(Manager, field);
    /// <summary>
    /// Client 0 is the host itself.
    /// </summary>
    static PlayerCtrl Player(ulong client) => Net.ConnectedClients[client].PlayerObject.GetComponent<PlayerCtrl>();
    /// <summary>
    /// The frame after the click lets the button's effects take hold before anything is asserted.
    /// </summary>
    static void Click(string button) { UI<Button>(button).onClick.Invoke(); Engine.Frame(); }

    static void MouseClick()
    {
        Input.SetMouseButton(0, true); Engine.Frame();
        Input.SetMouseButton(0, false); Engine.Frame();
    }

    // A remote client connects and registers under its name
    static PlayerCtrl Join(ulong client)
    {
        // Connecting spawns the client's player object; the registration RPC is then delivered as
        // if that client sent it, under the name Client plus its ID.
        Net.ConnectClient(client);
        PlayerCtrl p = Player(client);
        Net.DeliverServerRpc(client, p, "RegistPlayerServerRpc", p.NetworkObject, "Client" + client);
        return p;
    }

    // The remote clients ready up by RPC, the host by its button
    static void StartRound(params PlayerCtrl[] remotes)
    {
        // Each remote client readies under its own player ID. The host's ReadyBtn goes last, so
        // every player is ready when it is pressed.
        foreach (var p in remotes) Net.DeliverServerRpc(p.OwnerClientId, Manager, "PlayerReadyServerRpc", p.GetPlayerID());
        Click("ReadyBtn");
    }

    // A remote player throws from 3 units before the target
    static void Throw(PlayerCtrl from, PlayerCtrl at, PlayerCtrl.Bonus bonus = PlayerCtrl.Bonus.None)
    {
        // The item starts one unit up and 3 units short of the target, on the line between the two
        // players, so it hits without any aiming.
        Vector3 dir = (at.transform.position - from.transform.position).normalized;
        Net.DeliverServerRpc(from.OwnerClientId, from, "RequestToThrowItemServerRpc", from.GetPlayerID(), at.transform.position - dir * 3 + Vector3.up, dir, bonus);
    }

    [Fact]
    public void N1_JoinRegistersWithFirstFreeCharacterOnce()
    {
        Fixture.Host();
        PlayerCtrl c1 = Join(1);

        // The host has character 0 and the first joiner takes the first free one, 1. The UI lists
        // the joiner as entry 2 and dims that character's portrait to a red value of 0.5.
        Assert.Equal(new[] { 0, 1 }, List<int>("PlayersCharacters"));
        Assert.Equal("Client1", List<string>("PlayersNames")[1]);
        Assert.Equal("2. Client1", UI<List<Text>>("Descriptions")[1].text);
        Assert.Equal(0.5f, UI<List<Image>>("Portraits")[1].color.r);
        Assert.True(UI<List<GameObject>>("ChoosenMarks")[0].activeSelf);

        // A second registration from the same client is refused
        Assert.Equal(-1, Manager.RegistNewPlayer(c1.NetworkObject, "Again"));
        Assert.Equal(2, List<string>("PlayersNames").Count);
    }

    [Fact]
    public void N2_AllReadyStartsTheRound()
    {
        Fixture.Host();
        PlayerCtrl host = Player(0), c1 = Join(1);
        StartRound(c1);

        Assert.False(UI<GameObject>("PrepareScreen").activeSelf);
        // The round starts at 5 s, and each player is put on a spawn point 12 units from the
        // centre, with the chibi and puffed models of its character.
        Assert.Equal("0:05", UI<Text>("TimeLeftText").text);
        Assert.Equal(12, host.transform.position.magnitude, 2);
        Assert.Equal("ChibiPinkie(Clone)", host.transform.GetChild(0).GetChild(0).name);
        Assert.Equal("PuffedTwilight(Clone)", c1.transform.GetChild(1).GetChild(0).name);

        // The host is activated: W moves it
        Vector3 start = host.transform.position;
        // W is held for 0.5 s; moving more than 1 unit north shows that the host was activated.
        Input.SetKey(KeyCode.W, true);
        Engine.Run(0.5f);
        Assert.True(host.transform.position.z > start.z + 1);
    }

    [Fact]
    public void N3_TimeRunsOutToTheEndScreenWithTiedWinners()
    {
        Fixture.Host();
        PlayerCtrl c1 = Join(1), c2 = Join(2);
        StartRound(c1, c2);
        // Players 0 and 2 tie on 2 points, so both get a win mark and player 1 gets none.
        Manager.AddPointsToPlayer(0, 2);
        Manager.AddPointsToPlayer(2, 2);

        Engine.Run(1);
        Assert.Equal("0:04", UI<Text>("TimeLeftText").text);
        // 1 s and then 4.5 s more runs past the 5 s round, so the timer shows 0:00 and the end
        // screen is up.
        Engine.Run(4.5f);

        Assert.Equal("0:00", UI<Text>("TimeLeftText").text);
        Assert.True(UI<GameObject>("EndScreen").activeSelf);
        Assert.Equal("Twilight Client1 0", UI<List<Text>>("EndRows")[1].text);
        Assert.Equal("Fluttershy Client2 2", UI<List<Text>>("EndRows")[2].text);
        Assert.Equal(new[] { true, false, true }, UI<List<GameObject>>("WinMarks").Take(3).Select(m => m.activeSelf));
    }

    [Fact]
    public void N4_ResetClearsTheRoundAndRegistersParkedPlayers()
    {
        Fixture.Host();
        PlayerCtrl c1 = Join(1);
        StartRound(c1);
        // A player who joins in mid-round is parked under ID 6 and is not among the registered
        // names.
        PlayerCtrl late = Join(2);
        Assert.Equal(6, late.GetPlayerID());
        Assert.Equal(2, List<string>("PlayersNames").Count);

        // A parked player who leaves before the reset is not registered, this reset or the next
        Join(3);
        // Client 3 joins and leaves while parked, so no later reset registers it.
        Net.DisconnectClient(3);

        Manager.AddPointsToPlayer(0, 3);
        GameObject pillow = new GameObject("Pillow") { tag = "Obstacle" };
        // The reset clears ready marks and points, destroys objects tagged Obstacle and registers
        // the parked player under ID 2; Unity's null comparison shows the destroyed pillow is
        // gone.
        Click("ResetBtn");

        Assert.True(UI<GameObject>("PrepareScreen").activeSelf);
        Assert.False(UI<List<GameObject>>("ReadyMarks")[0].activeSelf);
        Assert.True(pillow == null);
        Assert.Equal(2, late.GetPlayerID());
        Assert.Equal(new[] { 0, 0, 0 }, List<int>("PlayersPoints"));
        // A second reset registers no one else, so three names remain: the host, client 1 and the
        // late client.
        Click("ResetBtn");
        Assert.Equal(3, List<string>("PlayersNames").Count);
    }

    [Fact]
    public void N5_ThrowsFlyOnTheHostAndScore()
    {
        Fixture.Host();
        PlayerCtrl host = Player(0), c1 = Join(1);
        StartRound(c1);

        // c1 stands at the centre; the host aims the mouse there and clicks twice, 0.2 s apart
        Input.mousePosition = Vector3.zero;
        MouseClick();
        // Two clicks one frame apart make a single throw, since the count falls by one; after 0.2
        // s, a third click throws again.
        MouseClick();
        Assert.Equal("29", UI<Text>("CupcakesText").text);
        Engine.Run(0.2f);
        MouseClick();
        Assert.Equal("28", UI<Text>("CupcakesText").text);
        // Both throws hit, giving the host two points and playing its Hited sound twice.
        Engine.Run(1);
        Assert.Equal(2, List<int>("PlayersPoints")[0]);
        Assert.Equal(2, Get<AudioSource>(host, "Hited").PlayCount);

        // The client's cupcake scores for it and splats the host
        Throw(c1, host);
        // The client's hit scores for Twilight, fills the host's saturation to 0.1 and shows a
        // chocolate vignette, which is gone 2.5 s later.
        Engine.Run(0.2f);
        Assert.Equal("Twilight: 1", UI<List<Text>>("PointsRows")[1].text);
        Assert.Equal(0.1f, UI<Image>("SaturationBar").fillAmount, 3);
        Assert.NotNull(Object.FindObjectOfType<ChocolateVignette>());
        Engine.Run(2.5f);
        Assert.Null(Object.FindObjectOfType<ChocolateVignette>());

        // None at 0
        MainGameScene.Set(host, "Cupcakes", 0);
        MouseClick();
        Assert.Empty(Object.FindObjectsOfType<ItemBehaviour>());
    }

    [Fact]
    public void N6_SaturationFallsPuffsDeflatesAndFlattens()
    {
        Fixture.Host();
        PlayerCtrl host = Player(0), c1 = Join(1);
        StartRound(c1);

        Throw(c1, host);
        // One hit's 0.1 has fallen to 0.08 after 1.1 s.
        Engine.Run(1.1f);
        Assert.Equal(0.08f, UI<Image>("SaturationBar").fillAmount, 3);

        // Ten more hits puff the host; a click from a puffed host throws nothing, so the count
        // stays at 30.
        for (int i = 0; i < 10; i++) Throw(c1, host);
        Engine.Run(1);
        Assert.True(host.isPlayerPuffed());
        MouseClick();
        Assert.Equal("30", UI<Text>("CupcakesText").text);

        // A throw with the carrot bonus deflates the host and empties its saturation.
        Throw(c1, host, PlayerCtrl.Bonus.Carrot);
        Engine.Run(1);
        Assert.False(host.isPlayerPuffed());
        Assert.Equal(0, UI<Image>("SaturationBar").fillAmount);

        // c1 rolls puffed into the host, who is flattened, flickers and straightens up
        c1.ActiveObjectPuffedFull();
        c1.Puffed();
        Get<NetworkVariable<bool>>(c1, "isMoving").Value = true;
        c1.transform.position = host.transform.position + Vector3.right;
        Engine.Run(0.1f);
        c1.transform.position = Vector3.zero;
        Assert.True(host.GetComponent<Animator>().GetBool("isFlatten"));
        // The host is invincible 1.4 s after being flattened and is no longer invincible 1 s after
        // that, when its chibi model, child 0, is active again.
        Engine.Run(1.3f);
        Assert.True(Get<bool>(host, "isInvincible"));
        Engine.Run(1);
        Assert.False(Get<bool>(host, "isInvincible"));
        Assert.True(host.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void N9_HatStaysThroughHitsIsThrownAtThePuffAndTaken()
    {
        Fixture.Host();
        PlayerCtrl host = Player(0), c1 = Join(1);
        // Setting character 0 to Applejack before the round makes the host wear the hat.
        List<int>("PlayersCharacters")[0] = (int)CakePartyManager.CharacterList.Applejack;
        StartRound(c1);
        HatOfApplejack hat = Object.FindObjectOfType<HatOfApplejack>();

        // Hits knock it askew, away from the thrower, and leave it on until the wearer puffs
        for (int i = 0; i < 15 && !host.isPlayerPuffed(); i++)
        {
            Assert.True(host.HasPlayerTheHat());
            Throw(c1, host);
            Engine.Run(0.2f);
            Assert.Equal(host.transform, hat.transform.parent);
            Assert.True(Vector3.Dot(hat.transform.rotation * Vector3.up, host.transform.position - c1.transform.position) > 0);
        }
        // One second after the puff, the hat is off and loose, within 3 units of the host.
        Engine.Run(1);
        Assert.False(host.HasPlayerTheHat());
        Assert.Null(hat.transform.parent);
        Assert.True(Vector3.Distance(hat.transform.position, host.transform.position) < 3);

        // Another player walking into the loose hat takes it, straight
        c1.transform.position = hat.transform.position - Vector3.up;
        Engine.Frame();
        Assert.True(c1.HasPlayerTheHat());
        Assert.Equal(Quaternion.identity, hat.transform.localRotation);

        // Leaving drops it where the wearer stood
        Net.DisconnectClient(1);
        Engine.Run(1);
        Assert.Null(hat.transform.parent);
        Assert.True(Vector3.Distance(hat.transform.position, c1.transform.position) < 3);

        // The host's reset removes it
        Click("ResetBtn");
        Assert.True(hat == null);
    }

    [Fact]
    public void N10_LeavingRenumbersAndExitReturnsToTheMenu()
    {
        Fixture.Host();
        Join(1);
        Join(2);
        // When client 1 leaves, client 2 moves up to entry 2 with its character 2, the third
        // slot's description is hidden and portrait 1 is back to a full red value, free again.
        Net.DisconnectClient(1);
        Engine.Frame();

        Assert.Equal(new[] { 0, 2 }, List<int>("PlayersCharacters"));
        Assert.Equal("2. Client2", UI<List<Text>>("Descriptions")[1].text);
        Assert.False(UI<List<Text>>("Descriptions")[2].gameObject.activeSelf);
        Assert.Equal(1, UI<List<Image>>("Portraits")[1].color.r);

        // The freed character goes to the next joiner
        Join(3);
        Assert.Equal(new[] { 0, 2, 1 }, List<int>("PlayersCharacters"));

        Click("ExitBtn");
        Assert.Equal("StartMenu", SceneManager.GetActiveScene().name);

        // The host's disconnect also returns to the menu
        Fixture.Host();
        // Disconnecting the host's own client also loads StartMenu and leaves no CakePartyManager.
        Net.DisconnectClient(0);
        Assert.Equal("StartMenu", SceneManager.GetActiveScene().name);
        Assert.Null(Object.FindObjectOfType<CakePartyManager>());
    }

    [Fact]
    public void N11_MuteTogglesTheMusic()
    {
        Fixture.Host();
        // The music source is the private field Music on the host's PlayerCtrl.
        AudioSource music = Get<AudioSource>(Player(0), "Music");
        Click("MuteBtn");
        Assert.True(music.mute);
        Click("MuteBtn");
        Assert.False(music.mute);
    }
}
