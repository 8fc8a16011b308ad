// Builds scene "Prototype" in code: a host with a player of each prototype (PlayerTest, PlayerTest2),
// their health texts, the apple prefab and the camera, with blank objects in place of art.
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using static MainGameScene;

public static class PrototypeScene
{
    public static void Build()
    {
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

        // A NetworkManager left from an earlier session gives way to the scene's own host.
        foreach (var old in Object.FindObjectsOfType<NetworkManager>()) Object.DestroyImmediate(old.gameObject);
        new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();

        // The apple falls once it is let go
        GameObject Apple = GameObject.CreatePrefab("Apple");
        Apple.tag = "Apple";
        SphereCollider Collider = Apple.AddComponent<SphereCollider>();
        Collider.radius = 1;
        Collider.isTrigger = true;
        Apple.AddComponent<Rigidbody>().useGravity = true;
        Apple.AddComponent<NetworkObject>();
        Apple.AddComponent<AppleTest>();

        // 16 units apart on the z axis, at their respawn heights: an apple thrown from one lands on
        // the other, and a mouse at the origin turns each toward the other.
        Player<PlayerTest>(Apple, new Vector3(0, 0.5f, -8)).SpawnAsPlayerObject(NetworkManager.ServerClientId);
        Player<PlayerTest2>(Apple, new Vector3(0, 1, 8)).Spawn();
    }

    static NetworkObject Player<T>(GameObject Apple, Vector3 Position) where T : NetworkBehaviour
    {
        GameObject Player = new GameObject(typeof(T).Name);
        Player.transform.position = Position;
        Player.AddComponent<Rigidbody>();
        Player.AddComponent<CapsuleCollider>();
        NetworkObject Network = Player.AddComponent<NetworkObject>();
        T Ctrl = Player.AddComponent<T>();
        Text Health = Child("HealthText", Player.transform).AddComponent<Text>();
        Health.text = "100";
        Set(Ctrl, "Apple", Apple);
        Set(Ctrl, "HealtTxt", Health);
        return Network;
    }
}
