using System.Reflection;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Prototype players (P1, P2) and the owner-driven animator (P3), in a small scene built here.
public class PrototypeTests
{
    private GameObject ApplePrefab;
    private Text Health;

    // A host, the main camera, the apple prefab and one host player of type T
    private T Setup<T>() where T : NetworkBehaviour
    {
        Engine.Reset();
        new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        ApplePrefab = GameObject.CreatePrefab("Apple");
        ApplePrefab.tag = "Apple";
        ApplePrefab.AddComponent<SphereCollider>().isTrigger = true;
        ApplePrefab.AddComponent<Rigidbody>();
        ApplePrefab.AddComponent<NetworkObject>();
        ApplePrefab.AddComponent<AppleTest>();
        var go = new GameObject("Player");
        go.transform.position = Vector3.up * 0.5f;
        go.AddComponent<NetworkObject>();
        go.AddComponent<Rigidbody>();
        go.AddComponent<CapsuleCollider>();
        Health = new GameObject("Health").AddComponent<Text>();
        Health.text = "100";
        var player = go.AddComponent<T>();
        Set(player, "Apple", ApplePrefab);
        Set(player, "HealtTxt", Health);
        go.GetComponent<NetworkObject>().SpawnAsPlayerObject(0);
        return player;
    }

    private static void Set(object o, string field, object value) =>
        o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

    private static void Fire()
    {
        Input.SetButton("Fire1", true);
        Engine.Frame();
        Input.SetButton("Fire1", false);
    }

    // count apples land on the player in one frame
    private void Hit(Component player, int count)
    {
        for (int i = 0; i < count; i++) Object.Instantiate(ApplePrefab, player.transform.position, Quaternion.identity);
        Engine.Frame();
    }

    // Dead at 0: parked at height y, back after 3 s with 100
    private void DiesAndComesBack(Component player, float y, float aliveY)
    {
        Assert.Equal("0", Health.text);
        Assert.Equal(y, player.transform.position.y, 3);
        Engine.Run(3.1f);
        Assert.Equal("100", Health.text);
        Assert.Equal(aliveY, player.transform.position.y, 3);
    }

    [Fact]
    public void P1_PlayerTestGetsAppleThrowsItAndRespawns()
    {
        var player = Setup<PlayerTest>();
        Engine.Run(0.6f);
        var apple = player.AppleToThrow;
        Assert.NotNull(apple);
        Assert.Equal(player.transform, apple.transform.parent);
        Assert.Equal(3.5f, apple.transform.position.y, 3);

        Fire();
        Engine.Frame();
        Assert.Null(player.AppleToThrow);
        Assert.Null(apple.transform.parent);
        Assert.False(apple.GetComponent<Rigidbody>().isKinematic);
        Assert.True(apple.GetComponent<Rigidbody>().velocity.z > 0); // thrown the way the player faces (+Z)

        Hit(player, 10);
        DiesAndComesBack(player, -10, 0.5f);
    }

    [Fact]
    public void P2_PlayerTest2ThrowsNewAppleAndServerHitsCost10()
    {
        var player = Setup<PlayerTest2>();
        Fire();
        var apple = Object.FindObjectOfType<AppleTest>();
        Assert.Single(Object.FindObjectsOfType<AppleTest>());
        Engine.Frame();
        Assert.Equal(1000 * Time.fixedDeltaTime, apple.GetComponent<Rigidbody>().velocity.z, 3); // force 1000, mass 1

        Hit(player, 1);
        Assert.Equal("90", Health.text);
        Hit(player, 9);
        DiesAndComesBack(player, 10, 1);
    }

    [Fact]
    public void P3_OwnerNotServerDrivesTheAnimator()
    {
        Engine.Reset();
        NetworkAnimator animator = new GameObject("Player").AddComponent<OwnerNetworkAnimator>();
        Assert.False(animator.IsServerAuthoritative());
    }
}
