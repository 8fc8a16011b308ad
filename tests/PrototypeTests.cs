using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Prototype players (P1, P2) in scene "Prototype", and the owner-driven animator (P3) in scene MainGame.
public class PrototypeTests
{
    static NetworkManager Net => NetworkManager.Singleton;

    // Both players face the mouse at the origin, so each throws at the other once PlayerTest holds its apple
    private static T Load<T>() where T : Object
    {
        Fixture.Load("Prototype");
        Engine.Run(0.6f);
        return Object.FindObjectOfType<T>();
    }

    private static void Fire()
    {
        Input.SetButton("Fire1", true);
        Engine.Frame();
        Input.SetButton("Fire1", false);
    }

    // count throws each, a second apart: every apple lands on the other player
    private static void Volleys(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Fire();
            Engine.Run(1);
        }
    }

    private static string Health(Component player) => player.GetComponentsInChildren<Text>()[0].text;

    // Dead at 0: parked at height y, back after 3 s with 100
    private static void DiesAndComesBack(Component player, float y, float aliveY)
    {
        Assert.Equal("0", Health(player));
        Assert.Equal(y, player.transform.position.y, 3);
        Engine.Run(3.1f);
        Assert.Equal("100", Health(player));
        Assert.Equal(aliveY, player.transform.position.y, 3);
    }

    [Fact]
    public void P1_PlayerTestThrowsItsAppleOnceAndIsHitByThrownApples()
    {
        var player = Load<PlayerTest>();

        // A remote client's throw, asked of the server, is made on the host's copy of its player
        Net.ConnectClient(1);
        var remote = Object.Instantiate(player, Vector3.left * 30, Quaternion.identity);
        remote.NetworkObject.SpawnAsPlayerObject(1);
        Net.DeliverServerRpc(1, remote, "PrepareAppleServerRpc", 1UL, remote.NetworkObject, remote.transform.position);
        var remoteApple = remote.GetComponentsInChildren<AppleTest>()[^1]; // after the copy of the held apple
        Net.DeliverServerRpc(1, remote, "GetAppleServerRpc", remoteApple.GetComponent<NetworkObject>(), Vector3.left * 2000);
        Assert.Null(remoteApple.transform.parent);

        var apple = player.AppleToThrow;
        Assert.Equal(player.transform, apple.transform.parent);
        Assert.Equal(3.5f, apple.transform.position.y, 3);
        Fire();
        Engine.Frame();
        Assert.Null(player.AppleToThrow);
        Assert.Null(apple.transform.parent);
        Assert.Equal(2000 * Time.fixedDeltaTime, apple.GetComponent<Rigidbody>().velocity.z, 3); // thrown once, mass 1
        Assert.Equal(-2000 * Time.fixedDeltaTime, remoteApple.GetComponent<Rigidbody>().velocity.x, 3);

        // The remote owner's hit has the server remove the spawned apple for everyone
        Net.DeliverServerRpc(1, remote, "DespawnAppleServerRpc", remoteApple.GetComponent<NetworkObject>());
        Engine.Frame();
        Assert.True(remoteApple == null);

        Engine.Run(1);
        Assert.Equal("90", Health(player));
        Volleys(9);
        DiesAndComesBack(player, -10, 0.5f);
    }

    [Fact]
    public void P2_PlayerTest2ThrowsNewAppleAndServerHitsCost10()
    {
        var player = Load<PlayerTest2>();
        Fire();
        var apple = Object.FindObjectsOfType<AppleTest>()[^1];
        Assert.Null(apple.transform.parent);
        Engine.Frame();
        Assert.Equal(-1000 * Time.fixedDeltaTime, apple.GetComponent<Rigidbody>().velocity.z, 3); // force 1000, mass 1

        Engine.Run(1);
        Assert.Equal("90", Health(player));
        Volleys(9);
        DiesAndComesBack(player, 10, 1);
    }

    [Fact]
    public void P3_OwnerNotServerDrivesTheAnimator()
    {
        Fixture.Host();
        Net.ConnectClient(1);
        var guest = Net.ConnectedClients[1].PlayerObject;
        Net.DeliverAnimatorParameter(1, guest.GetComponent<OwnerNetworkAnimator>(), "isRun", true);
        Assert.True(guest.GetComponent<Animator>().GetBool("isRun"));

        // A server-driven animator takes nothing from the owner
        Net.DeliverAnimatorParameter(1, guest.gameObject.AddComponent<NetworkAnimator>(), "isRun", false);
        Assert.True(guest.GetComponent<Animator>().GetBool("isRun"));
    }
}
