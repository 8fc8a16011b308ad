// Builds scene "MainGameLocal" in code: the local game's objects, prefabs and serialized fields, with
// blank objects in place of art; two players share the machine, with controls "P1 ..." and "P2 ...".
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static MainGameScene;

public static class MainGameLocalScene
{
    public static void Build()
    {
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

        // Six spawn points on a circle of radius 12, all within throw range of each other
        Transform Spawns = new GameObject("SpawnPoints").transform;
        for (int i = 0; i < 6; i++)
        {
            Child("SpawnPoint" + i, Spawns).transform.position = Quaternion.Euler(0, i * 60, 0) * Vector3.forward * 12;
        }

        BuildUI();

        GameObject ManagerObject = new GameObject("CakePartyManagerLocal");
        AudioSource Music = ManagerObject.AddComponent<AudioSource>();
        Music.loop = true;
        CakePartyManagerLocal Manager = ManagerObject.AddComponent<CakePartyManagerLocal>();
        List<GameObject> Chibis = Models("Chibi"), Puffeds = Models("Puffed");
        Set(Manager, "Music", Music);
        Set(Manager, "ChibiPrefabs", Chibis);
        Set(Manager, "PuffedPrefabs", Puffeds);

        GameObject Hat = GameObject.CreatePrefab("ApplejackHat");
        Hat.AddComponent<Rigidbody>().drag = 3;
        SphereCollider HatCollider = Hat.AddComponent<SphereCollider>();
        HatCollider.isTrigger = true;
        HatCollider.radius = 1.5f; // reaches a chibi's body from its head
        Hat.AddComponent<HatOfApplejackLocal>();
        Set(Manager, "ApplejackHat", Hat);

        GameObject Cupcake = CupcakePrefab();
        var Thrown = new List<GameObject> { BonusSceneParts.ThrownItem("Pan"), BonusSceneParts.ThrownItem("Carrot") };
        for (int i = 0; i < 2; i++)
        {
            AddPlayer(i, Chibis[i], Puffeds[i], Cupcake, Thrown, Spawns.GetChild(i).position);
        }

        BonusSceneParts.AddTo(false);
    }

    static void AddPlayer(int i, GameObject ChibiModel, GameObject PuffedModel, GameObject Cupcake, List<GameObject> Thrown, Vector3 Position)
    {
        GameObject Player = new GameObject("Player" + (i + 1)) { tag = "Player" };
        Player.transform.position = Position;
        // Child 0 is the chibi slot, child 1 the puffed slot, each holding one model.
        Object.Instantiate(ChibiModel, Child("ChibiFull", Player.transform).transform);
        Object.Instantiate(PuffedModel, Child("PuffedFull", Player.transform, false).transform);

        AddBody(Player);

        PlayerCtrlLocal Ctrl = Player.AddComponent<PlayerCtrlLocal>();
        Set(Ctrl, "InputPrefix", "P" + (i + 1) + " ");
        foreach (string Sound in new[] { "Clop", "Roll", "Throw", "ItemPicked", "PanPicked", "BlowingUp", "DeflateDown", "Flatten" })
        {
            Set(Ctrl, Sound, Player.AddComponent<AudioSource>());
        }
        Set(Ctrl, "Cupcake", Cupcake);
        Set(Ctrl, "Bonuses", Thrown);
    }

    static void BuildUI()
    {
        UICtrlLocal UI = new GameObject("UI").AddComponent<UICtrlLocal>();
        Transform Root = UI.transform;
        GameObject Prepare = Child("PrepareScreen", Root), End = Child("EndScreen", Root, false);
        Set(UI, "PrepareScreen", Prepare);
        Set(UI, "EndScreen", End);

        GameObject Vignette = GameObject.CreatePrefab("ChocolateVignette");
        Vignette.AddComponent<Image>();
        Vignette.AddComponent<ChocolateVignette>();
        Set(UI, "Vignette", Vignette);

        Set(UI, "TimeLeftText", Child("TimeLeft", Root).AddComponent<Text>());
        // The round lasts 5 s by default.
        Slider TimeSlider = Child("TimeToPlay", Prepare.transform).AddComponent<Slider>();
        TimeSlider.minValue = 5;
        TimeSlider.maxValue = 300;
        TimeSlider.wholeNumbers = true;
        TimeSlider.value = 5;
        Set(UI, "TimeToPlaySlider", TimeSlider);
        Set(UI, "StartBtn", Child("StartBtn", Prepare.transform).AddComponent<Button>());
        Set(UI, "ResetBtn", Child("ResetBtn", Root).AddComponent<Button>());
        Set(UI, "MuteBtn", Child("MuteBtn", Root).AddComponent<Button>());

        // Each player's character choice (first free: the player's number) and panel
        var Choices = new List<Dropdown>(); var Panels = new List<Transform>();
        for (int i = 0; i < 2; i++)
        {
            Dropdown Choice = Child("P" + (i + 1) + " Character", Prepare.transform).AddComponent<Dropdown>();
            Choice.value = i;
            Choices.Add(Choice);
            Transform Panel = Child("Panel" + (i + 1), Root).transform;
            Child("Cupcakes", Panel).AddComponent<Text>();
            Child("Saturation", Panel).AddComponent<Image>().fillAmount = 0;
            Transform Icons = Child("Bonuses", Panel).transform;
            for (int j = 0; j < 8; j++) { Child("BonusIcon" + j, Icons, false); }
            Panels.Add(Panel);
        }
        Set(UI, "CharacterChoice", Choices);
        Set(UI, "PlayerPanels", Panels);

        var PointsRows = new List<Text>(); var EndRows = new List<Text>(); var WinMarks = new List<GameObject>();
        for (int i = 0; i < 6; i++)
        {
            PointsRows.Add(Child("Points" + i, Root, false).AddComponent<Text>());
            EndRows.Add(Child("EndRow" + i, End.transform, false).AddComponent<Text>());
            WinMarks.Add(Child("Win" + i, End.transform, false));
        }
        Set(UI, "PointsRows", PointsRows);
        Set(UI, "EndRows", EndRows);
        Set(UI, "WinMarks", WinMarks);
    }
}
