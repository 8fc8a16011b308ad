/*
 * Drives the two-player scene MainGameLocal through its own buttons, dropdowns, slider and
 * per-player input axes, then reads back UI texts, fill bars and which objects are active. Each
 * test reloads the scene with Fixture.Load, so no state carries over, and the helpers find
 * players, panels and UI rows by their scene names. Time is stepped a frame or a number of seconds
 * at a time, so that each assertion falls just before or just after the moment a rule should take
 * effect.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs L1, L2: scene "MainGameLocal", two players on one machine ("P1 ", "P2 " controls).
public class LocalTests
{
    /// <summary>
    /// The tests expect the objects Player1 and Player2 to carry player IDs 0 and 1.
    /// </summary>
    static PlayerCtrlLocal P(int n) => GameObject.Find("Player" + n).GetComponent<PlayerCtrlLocal>();
    static string Text(string path) => GameObject.Find("UI").transform.Find(path).GetComponent<Text>().text;
    /// <summary>
    /// GameObject.Find returns only active objects, so this tells whether the named object is
    /// currently shown.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name) != null;
    /// <summary>
    /// Panel n belongs to player n, so Saturation(1) is the first player's fill bar, from 0 to 1.
    /// </summary>
    static float Saturation(int n) => GameObject.Find("Panel" + n).transform.Find("Saturation").GetComponent<Image>().fillAmount;

    // Player "from" stands at the origin and throws a cupcake at "to", 8 units north.
    static void Throw(int from, int to)
    {
        P(from).TeleportPlayer(Vector3.zero);
        P(to).TeleportPlayer(Vector3.forward * 8);
        // An axis value of 1 aims north, toward the target; after the throw the axis is left at 1
        // and only Fire1 is released.
        Input.SetAxis("P" + from + " RVertical", 1);
        Input.SetButton("P" + from + " Fire1", true);
        // Fire1 is held for a single frame, so one throw is made; the 0.3 s that follows lets the
        // cupcake cover the 8 units and hit.
        Engine.Frame();
        Input.SetButton("P" + from + " Fire1", false);
        Engine.Run(0.3f);
    }

    [Fact]
    public void L1_LocalRound()
    {
        Fixture.Load("MainGameLocal");
        Assert.Equal(0, P(1).GetPlayerID());
        Assert.Equal(1, P(2).GetPlayerID());

        // First free characters; a reset cuts the round
        Scenes.Click("StartBtn");
        Engine.Frame();
        // After the first start, both players keep their default characters, which the points rows
        // show as Pinkie and Twilight.
        Assert.Equal("Pinkie: 0", Text("Points0"));
        Assert.Equal("Twilight: 0", Text("Points1"));
        Assert.False(Shown("PrepareScreen"));
        Engine.Run(1);
        // A reset in mid-round brings back the prepare screen; no end screen appears in the 6 s
        // that follow, so the reset also stopped the round timer.
        Scenes.Click("ResetBtn");
        Assert.True(Shown("PrepareScreen"));
        Engine.Run(6);
        Assert.False(Shown("EndScreen"));

        // Picked character and time; a hit scores
        GameObject.Find("P2 Character").GetComponent<Dropdown>().value = 4;
        // Dropdown value 4 gives the second player Rarity, and the slider sets a 7 s round, which
        // the timer shows as 0:07.
        GameObject.Find("TimeToPlay").GetComponent<Slider>().value = 7;
        Scenes.Click("StartBtn");
        Engine.Frame();
        Assert.Equal("ChibiRarity(Clone)", P(2).transform.GetChild(0).GetChild(0).name);
        Assert.Equal("0:07", Text("TimeLeft"));
        Throw(1, 2);
        Assert.Equal("Pinkie: 1", Text("Points0"));
        // One hit gives the thrower a point, leaves 29 on its panel and adds 0.1 to the target's
        // saturation.
        Assert.Equal("29", Text("Panel1/Cupcakes"));
        Assert.Equal(0.1f, Saturation(2), 3);

        // About 0.3 s passed during the throw, so 6.4 s more stays short of the 7 s round and a
        // further 0.4 s passes it.
        Engine.Run(6.4f);
        Assert.False(Shown("EndScreen"));
        Engine.Run(0.4f);
        // Each end row gives the character, a player label and the points; only the leader's win
        // mark is shown.
        Assert.Equal("Pinkie Игрок 1 1", Text("EndScreen/EndRow0"));
        Assert.Equal("Rarity Игрок 2 0", Text("EndScreen/EndRow1"));
        Assert.True(Shown("Win0"));
        Assert.False(Shown("Win1"));

        AudioSource Music = GameObject.Find("CakePartyManagerLocal").GetComponent<AudioSource>();
        // The music source sits on CakePartyManagerLocal, and each click on MuteBtn flips its
        // mute.
        Scenes.Click("MuteBtn");
        Assert.True(Music.mute);
        Scenes.Click("MuteBtn");
        Assert.False(Music.mute);
    }

    [Fact]
    public void L2_BonusesObstaclesAndHatActOnLocalPlayers()
    {
        Fixture.Load("MainGameLocal");
        GameObject.Find("P1 Character").GetComponent<Dropdown>().value = 3; // Applejack wears the hat
        GameObject.Find("TimeToPlay").GetComponent<Slider>().value = 60;
        Scenes.Click("StartBtn");
        Engine.Frame();

        // Holding Fire2 on a bonus takes it, the next press places it; the bonus is back after 5 s
        GameObject Bonus = GameObject.FindGameObjectsWithTag("Turret")[0];
        // The bonus taken is the first object tagged Turret; while it is held, its icon is
        // BonusIcon5.
        P(1).TeleportPlayer(Bonus.transform.position);
        // In the first pass, holding Fire2 for 0.04 s takes the bonus; in the second, the press
        // places it as ObstacleOwnerId:0. The icon shows while the button is held in both passes
        // and is gone afterwards.
        for (int i = 0; i < 2; i++)
        {
            Input.SetButton("P1 Fire2", true);
            Engine.Run(0.04f);
            Assert.True(Shown("BonusIcon5"));
            Input.SetButton("P1 Fire2", false);
            Engine.Frame();
        }
        Assert.False(Shown("BonusIcon5"));
        Assert.True(Shown("ObstacleOwnerId:0"));

        // The turret shoots the opponent in range for its owner
        P(1).TeleportPlayer(Vector3.zero);
        // Player 2 is put 16 units north of where the bonus stood; within one second the turret's
        // shot scores for player 1, its owner.
        P(2).TeleportPlayer(Bonus.transform.position + Vector3.forward * 16);
        Engine.Run(1);
        Assert.Equal("Applejack: 1", Text("Points0"));
        Assert.False(Bonus.GetComponent<MeshRenderer>().enabled);
        // The bonus was taken a little over 1 s earlier, so 4 s more passes the 5 s local respawn
        // time.
        Engine.Run(4);
        Assert.True(Bonus.GetComponent<MeshRenderer>().enabled);

        // Hits leave the hat on its wearer; it comes off at the puff, near them, and the other player takes it
        Transform Hat = Object.FindObjectOfType<HatOfApplejackLocal>().transform;
        // Throws stop as soon as player 1 is puffed, after at most 15; before each hit, the hat
        // must still be on player 1.
        for (int i = 0; i < 15 && !P(1).isPlayerPuffed(); i++)
        {
            Assert.Equal(P(1).transform, Hat.parent);
            Throw(2, 1);
        }
        Engine.Run(1);
        Assert.Null(Hat.parent);
        Assert.True(Vector3.Distance(Hat.position, P(1).transform.position) < 3);
        // Player 2 is placed at the hat's ground position, and a single frame is enough for it to
        // pick the hat up.
        P(2).TeleportPlayer(new Vector3(Hat.position.x, 0, Hat.position.z));
        Engine.Frame();
        Assert.Equal(P(2).transform, Hat.parent);
    }

    [Fact]
    public void HitsPuffARollingPuffFlattensACarrotDeflates()
    {
        Fixture.Load("MainGameLocal");
        Scenes.Click("StartBtn");
        // Up to 15 hits from player 2 are enough to puff player 1.
        for (int i = 0; i < 15 && !P(1).isPlayerPuffed(); i++) Throw(2, 1);
        Assert.True(P(1).isPlayerPuffed());
        // 0.6 s after the puff, the player's child 1, which holds the puffed model, is active.
        Engine.Run(0.6f);
        Assert.True(P(1).transform.GetChild(1).gameObject.activeSelf);

        // With the axis held, puffed player 1 rolls right; player 2, one unit to its right, is
        // flattened within 0.1 s.
        Input.SetAxis("P1 Horizontal", 1);
        P(2).TeleportPlayer(P(1).transform.position + Vector3.right);
        Engine.Run(0.1f);
        Assert.True(P(2).GetComponent<Animator>().GetBool("isFlatten"));

        Input.SetAxis("P1 Horizontal", 0);
        // Standing for 0.7 s on the first object tagged Carrot deflates player 1 and empties its
        // saturation.
        P(1).TeleportPlayer(GameObject.FindGameObjectsWithTag("Carrot")[0].transform.position);
        Engine.Run(0.7f);
        Assert.False(P(1).isPlayerPuffed());
        Assert.Equal(0, Saturation(1));
    }

    [Fact]
    public void ThrowsCountDownWithCooldownAndOwnCupcakesDoNotScore()
    {
        Fixture.Load("MainGameLocal");
        Scenes.Click("StartBtn");
        P(1).TeleportPlayer(Vector3.zero);
        P(2).TeleportPlayer(new Vector3(20, 0, -20)); // out of the line of fire
        // Three one-frame presses fall inside the 0.2 s cooldown, so only the first throws and the
        // count drops by one.
        for (int i = 0; i < 3; i++)
        {
            Input.SetButton("P1 Fire1", true);
            Engine.Frame();
            Input.SetButton("P1 Fire1", false);
            Engine.Frame();
        }
        Assert.Equal("29", Text("Panel1/Cupcakes")); // 0.2 s apart
        Engine.Run(0.2f);
        // Once RemoveCupcakes has returned true, the next throw leaves the panel at 0 and scores
        // no point.
        Assert.True(P(1).RemoveCupcakes());
        Throw(1, 2);
        Assert.Equal("0", Text("Panel1/Cupcakes"));
        Assert.Equal("Pinkie: 0", Text("Points0"));

        // A cupcake named with the target's own ID does not score
        var Own = Object.Instantiate(MainGameScene.CupcakePrefab(), P(2).transform.position, Quaternion.identity);
        // A cupcake named with ID 1, which is player 2's own, lands on player 2 and leaves its
        // points unchanged.
        Own.name = "Cupcake1";
        Engine.Frame();
        Assert.Equal("Twilight: 0", Text("Points1"));
    }

    [Fact]
    public void SaturationFallsTwoASecond()
    {
        Fixture.Load("MainGameLocal");
        Scenes.Click("StartBtn");
        Throw(2, 1);
        Throw(2, 1);
        // Two hits give 0.2, and 2 s later the bar is at 0.16, so saturation falls by 0.02 each
        // second.
        Assert.Equal(0.2f, Saturation(1), 3);
        Engine.Run(2);
        Assert.Equal(0.16f, Saturation(1), 3);
    }
}
