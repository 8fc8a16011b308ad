using UnityEngine;
using UnityEngine.SceneManagement;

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
    }
}
