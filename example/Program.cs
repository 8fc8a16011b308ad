using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: plays the engine's part for a short scripted session through the scenes' own
/// buttons and inputs, and prints what the screens show.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scenes.RegisterAll();
        SceneManager.LoadScene("StartMenu");
        Engine.Frame();
        Console.WriteLine("Menu, name field: " + Scenes.Field("NameIF").text);

        PlayLocalRound();

        SceneManager.LoadScene("StartMenu");
        Engine.Frame();
        PlayOnlineRound();

        PlayPrototypes();
    }

    // Two players on one machine: the second picks a character, the first throws at the second.
    static void PlayLocalRound()
    {
        Scenes.Click("LocalBtn");
        Engine.Frame();
        Console.WriteLine("\nLocal game (" + SceneManager.GetActiveScene().name + ")");
        GameObject.Find("P2 Character").GetComponent<Dropdown>().value = 4;
        Scenes.Click("StartBtn");
        Engine.Frame();
        Transform first = GameObject.Find("Player1").transform, second = GameObject.Find("Player2").transform;
        Vector3 aim = second.position - first.position;
        Input.SetAxis("P1 RHorizontal", aim.x);
        Input.SetAxis("P1 RVertical", aim.z);
        for (int i = 0; i < 3; i++) Press("P1 Fire1", 0.3f);
        Show("During the round");
        Engine.Run(5);
        Show("End screen");
    }

    // Hosting a private lobby, a second client connects, both get ready and each scores a hit.
    static void PlayOnlineRound()
    {
        Scenes.Click("CreatePrivateLobbyBtn");
        Console.WriteLine("\nPrivate lobby code: " + Scenes.Field("JoinCodeTxt").text);
        Scenes.Click("StartGameBtn");
        Engine.Frame();
        Console.WriteLine("Online game (" + SceneManager.GetActiveScene().name + ")");

        NetworkManager net = NetworkManager.Singleton;
        net.ConnectClient(1);
        Engine.Frame();
        PlayerCtrl host = net.ConnectedClients[0].PlayerObject.GetComponent<PlayerCtrl>();
        PlayerCtrl guest = net.ConnectedClients[1].PlayerObject.GetComponent<PlayerCtrl>();
        net.DeliverServerRpc(1, guest, "RegistPlayerServerRpc", guest.NetworkObject, "Guest_512");
        Show("Prepare screen");

        Scenes.Click("ReadyBtn");
        net.DeliverServerRpc(1, UnityEngine.Object.FindObjectOfType<CakePartyManager>(), "PlayerReadyServerRpc", 1);
        Engine.Frame();
        // The guest's own machine would place it; here the host's copy stands three steps ahead.
        guest.transform.position = host.transform.position + Vector3.forward * 6;
        Input.mousePosition = new Vector3(guest.transform.position.x, guest.transform.position.z);
        Press("mouse", 0.5f);
        Vector3 back = (host.transform.position - guest.transform.position).normalized;
        net.DeliverServerRpc(1, guest, "RequestToThrowItemServerRpc", 1, guest.transform.position + back * 2 + Vector3.up, back, PlayerCtrl.Bonus.None);
        Engine.Run(0.5f);
        Show("During the round");
        Engine.Run(5);
        Show("End screen");
    }

    // The prototype players face each other across the mouse; each throws once at the other.
    static void PlayPrototypes()
    {
        SceneManager.LoadScene("Prototype");
        Input.mousePosition = Vector3.zero;
        Engine.Run(0.6f);
        Console.WriteLine("\nPrototype players (" + SceneManager.GetActiveScene().name + ")");
        Press("Fire1", 1);
        Show("After one throw each");
    }

    static void Press(string button, float wait)
    {
        if (button == "mouse") Input.SetMouseButton(0, true); else Input.SetButton(button, true);
        Engine.Frame();
        if (button == "mouse") Input.SetMouseButton(0, false); else Input.SetButton(button, false);
        Engine.Run(wait);
    }

    // Every text the screen shows now, with the winners' marks.
    static void Show(string title)
    {
        Console.WriteLine("  " + title + ":");
        foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.text != ""))
        {
            bool winner = text.name.StartsWith("EndRow") && GameObject.Find("Win" + text.name.Substring(6)) != null;
            Console.WriteLine("    " + text.transform.parent.name + "/" + text.name + ": " + text.text + (winner ? "  (winner)" : ""));
        }
    }
}
