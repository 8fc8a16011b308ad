using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Fixture
{
    public static void Load(string scene)
    {
        Engine.Reset();
        Scenes.RegisterAll();
        SceneManager.LoadScene(scene);
        Engine.Frame();
    }

    // The host's way into scene MainGame: a private lobby from the menu, then StartGameBtn.
    public static void Host()
    {
        Load("StartMenu");
        Scenes.Click("CreatePrivateLobbyBtn");
        Scenes.Click("StartGameBtn");
        Engine.Frame();
    }
}
