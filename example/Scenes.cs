using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The scenes the game loads by name, built in code with blank placeholders for art and
/// registered with the engine stand-in's SceneManager.
/// </summary>
public static class Scenes
{
    public static void RegisterAll()
    {
        SceneManager.RegisterScene("StartMenu", BuildStartMenu);
        SceneManager.RegisterScene("MainGame", MainGameScene.Build);
        SceneManager.RegisterScene("MainGameLocal", MainGameLocalScene.Build);
        SceneManager.RegisterScene("Prototype", PrototypeScene.Build);
    }

    // The menu: StartMenuUI with its buttons, fields and screens, a NetworkManager with its transport.
    static void BuildStartMenu()
    {
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

        // A NetworkManager left from an earlier session gives way to the menu's own.
        foreach (var old in Object.FindObjectsOfType<NetworkManager>()) Object.DestroyImmediate(old.gameObject);
        var net = new GameObject("NetworkManager");
        net.AddComponent<UnityTransport>();
        net.AddComponent<NetworkManager>();

        var menu = new GameObject("StartMenuUI").AddComponent<StartMenuUI>();
        MainGameScene.Set(menu, "ButtonClick", menu.gameObject.AddComponent<AudioSource>());
        MainGameScene.Set(menu, "Selected", menu.gameObject.AddComponent<AudioSource>());
        foreach (string screen in new[] { "LoadScreen", "CreatePrivateLobbyScreen", "ErrorMessage", "ErrorNoLobby", "ErrorNet" })
        {
            var go = new GameObject(screen);
            go.SetActive(false);
            MainGameScene.Set(menu, screen, go);
        }
        foreach (string button in new[] { "LocalBtn", "NetBtn", "ReloadBtn", "CreateLobbyBtn", "CreatePrivateLobbyBtn",
            "JoinLobbyBtn", "JoinPrivateLobbyBtn", "CoppyBtn", "StartGameBtn" })
            MainGameScene.Set(menu, button, new GameObject(button).AddComponent<Button>());
        foreach (string field in new[] { "NameIF", "JoinCodeIF", "JoinCodeTxt" })
            MainGameScene.Set(menu, field, new GameObject(field).AddComponent<TMP_InputField>());
        GameObject.Find("NameIF").GetComponent<TMP_InputField>().text = "Player";
    }

    // Host side helpers for the example and the tests.
    public static void Click(string button) => GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
    public static TMP_InputField Field(string name) => GameObject.Find(name).GetComponent<TMP_InputField>();
}
