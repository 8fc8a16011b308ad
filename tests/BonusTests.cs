using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs N7, N8 (scene MainGame, hosted) and the rules of bonuses and obstacles.
public class BonusTests
{
    static NetworkManager Net => NetworkManager.Singleton;
    static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    static UICtrl UI => Object.FindObjectOfType<UICtrl>();
    static string Cupcakes => Get<Text>(UI, "CupcakesText").text;
    static int Points(int id) => Get<List<int>>(Object.FindObjectOfType<CakePartyManager>(), "PlayersPoints")[id];
    static bool Shown(string bonus) => GameObject.Find(bonus).GetComponent<MeshRenderer>().enabled;

    // The host with a registered remote client 1 at the centre, a round of 60 s started
    static (PlayerCtrl, PlayerCtrl) Round()
    {
        Fixture.Host();
        PlayerCtrl host = Net.ConnectedClients[0].PlayerObject.GetComponent<PlayerCtrl>();
        Net.ConnectClient(1);
        PlayerCtrl c1 = Net.ConnectedClients[1].PlayerObject.GetComponent<PlayerCtrl>();
        Net.DeliverServerRpc(1, c1, "RegistPlayerServerRpc", c1.NetworkObject, "Client1");
        Net.DeliverServerRpc(1, Object.FindObjectOfType<CakePartyManager>(), "PlayerReadyServerRpc", 1);
        Get<Slider>(UI, "TimeToPlaySlider").value = 60;
        Get<Button>(UI, "ReadyBtn").onClick.Invoke();
        Engine.Frame();
        return (host, c1);
    }

    static void Fire2(bool down) { Input.SetButton("Fire2", down); Engine.Frame(); }

    // Client 1 places an obstacle as its UseBonus does
    static void Place(PlayerCtrl c1, int id, Vector3 at, params object[] user)
        => Net.DeliverServerRpc(1, c1, "RequestToSpawnObstacleServerRpc", new object[] { id, at, 0f, 1 }.Concat(user).ToArray());

    [Fact]
    public void N7_BonusIsTakenUsedAndPanGivesCupcakes()
    {
        var (host, c1) = Round();
        // Facing north (mouse above), the host holds Fire2 on the portal: taken, icon shown, hidden
        host.transform.position = GameObject.Find("Bonus6").transform.position;
        Input.mousePosition = new Vector3(host.transform.position.x, 100, 0);
        Engine.Frame();
        Fire2(true);
        Assert.True(Get<List<GameObject>>(UI, "BonusIcons")[6].activeSelf);
        Assert.False(Shown("Bonus6"));
        Fire2(false);
        // The next press and release places it 4 units ahead, named with the owner's ID
        Fire2(true);
        Fire2(false);
        GameObject portal = GameObject.Find("ObstacleOwnerId:0");
        Assert.NotNull(portal.GetComponent<Portal>());
        Assert.Equal(24, portal.transform.position.z, 2);
        Assert.False(Get<List<GameObject>>(UI, "BonusIcons")[6].activeSelf);

        // The carrot is thrown
        host.transform.position = GameObject.Find("Bonus1").transform.position;
        Engine.Frame();
        Fire2(true); Fire2(false); Fire2(true); Fire2(false);
        Assert.Equal("ThrownCarrot(Clone)", Object.FindObjectOfType<ItemBehaviour>().name);

        // A pan walked over gives 20 cupcakes; the spawner's pan is back 10 s after it is taken
        host.transform.position = GameObject.Find("Bonus0").transform.position;
        Engine.Run(0.1f);
        Assert.Equal("50", Cupcakes);
        BonusSpawner spawner = Object.FindObjectOfType<BonusSpawner>();
        host.transform.position = spawner.transform.position;
        Engine.Run(0.1f);
        Assert.Equal("70", Cupcakes);
        Assert.Equal(0, spawner.transform.childCount);
        Engine.Run(9.8f);
        Assert.Equal("70", Cupcakes);
        Engine.Run(0.2f);
        Assert.Equal("90", Cupcakes);

        // A client's obstacle appears here too
        Place(c1, 2, Vector3.zero);
        Assert.NotNull(GameObject.Find("ObstacleOwnerId:1"));
    }

    [Fact]
    public void N8_ObstaclesPushTeleportEatAndFollow()
    {
        var (host, c1) = Round();
        Transform model = host.transform.GetChild(0).GetChild(0);
        // Powder: the host is pushed away and sneezes
        host.transform.position = new Vector3(5, 0, 0);
        Place(c1, 3, new Vector3(6.5f, 0, 0));
        Engine.Run(1);
        Assert.True(host.transform.position.x < 0);
        Assert.True(model.Find("Sneeze").GetComponent<AudioSource>().isPlaying);

        // Portal: to a spawn point
        host.transform.position = new Vector3(-5, 0, -5);
        Place(c1, 6, new Vector3(-5, 0, -5));
        Engine.Frame();
        Engine.Frame();
        Assert.Equal(12, host.transform.position.magnitude, 2);

        // Soap: follows client 1, and lets the host's cupcake through to it
        Place(c1, 4, c1.transform.position, c1.NetworkObject);
        c1.transform.position = new Vector3(3, 0, -3);
        Engine.Frame();
        Assert.Equal(c1.transform.position, Object.FindObjectOfType<SoapRoadBehaviour>().transform.position);
        host.transform.position = new Vector3(3, 0, -9.2f);
        Input.mousePosition = new Vector3(3, -3, 0);
        Input.SetMouseButton(0, true); Engine.Frame();
        Input.SetMouseButton(0, false); Engine.Run(0.3f);
        Assert.Equal(1, Points(0));

        // Parasprite: flies to the host and eats its cupcakes
        Place(c1, 7, host.transform.position + Vector3.right * 5);
        Engine.Run(1);
        Assert.Equal("0", Cupcakes);
        Assert.Null(Object.FindObjectOfType<Parasprite>());
    }

    [Fact]
    public void PowderSparesItsOwner()
    {
        var (host, c1) = Round();
        c1.transform.position = new Vector3(5, 0, 0);
        Place(c1, 3, new Vector3(5, 0, 0));
        Engine.Frame();
        Assert.Equal(0, c1.transform.GetChild(0).GetChild(0).Find("Sneeze").GetComponent<AudioSource>().PlayCount);
    }

    [Fact]
    public void TurretFiresAtOpponentsInRangeOnlyAndBreaksWhenPlacedOnAPlayer()
    {
        var (host, c1) = Round();
        ObstacleManager obstacles = Object.FindObjectOfType<ObstacleManager>();
        // The owner close by, the opponent 35 units away: no shot
        host.transform.position = new Vector3(10, 0, 5);
        c1.transform.position = new Vector3(-25, 0, 0);
        obstacles.SpawnObstacle(5, new Vector3(10, 0, 0), 0, 0);
        Engine.Run(2);
        Turret turret = Object.FindObjectOfType<Turret>();
        Assert.Equal(0, Get<AudioSource>(turret, "Throw").PlayCount);
        // The opponent 10 units away is shot once a second, and hit
        c1.transform.position = Vector3.zero;
        Engine.Run(1.5f);
        Assert.Equal(2, Get<AudioSource>(turret, "Throw").PlayCount);
        Assert.Equal(2, Points(0));

        // Placed on a player it breaks and is gone 3 s later
        obstacles.SpawnObstacle(5, c1.transform.position, 0, 0);
        Engine.Run(0.1f);
        Turret broken = Object.FindObjectsOfType<Turret>()[1];
        Assert.True(broken.GetComponentsInChildren<ParticleSystem>()[3].isPlaying);
        Assert.False(broken.GetComponentsInChildren<MeshRenderer>()[1].enabled);
        Engine.Run(3);
        Assert.True(broken == null);
    }

    [Fact]
    public void BonusesComeBackAfter10sOnlineAnd5sLocally()
    {
        Fixture.Host();
        GameObject.Find("Bonus2").GetComponent<ObtainableBonus>().Deactivate();
        Engine.Run(9.9f);
        Assert.False(Shown("Bonus2"));
        Engine.Run(0.2f);
        Assert.True(Shown("Bonus2"));

        Fixture.Load("MainGameLocal");
        GameObject.Find("Bonus2").GetComponent<ObtainableBonus>().Deactivate();
        Engine.Run(4.9f);
        Assert.False(Shown("Bonus2"));
        Engine.Run(0.2f);
        Assert.True(Shown("Bonus2"));
    }
}
