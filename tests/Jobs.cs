/*
 * Tests that drive the game's scenes one fixed step at a time and check what the joined scripts do
 * with cars, laps, the pit, the challenge race, coins, the camera, music, the tutorial and referal
 * uploads. Each test calls Load, then advances with Steps or Engine.Step, moving cars with Place
 * and Cross and reading text, audio, animator flags and positions. Engine, Input and Time are
 * static and shared by every test, and the assembly attribute runs the tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of the game, each stepping the example's scenes with the real scripts joined as
// the scenes join them.
public class Jobs
{
    // Loads a scene for a player who has seen the tutorial, unless told otherwise.
    static void Load(string scene, bool tutorialSeen = true)
    {
        Scenes.Register();
        Engine.Start(scene);
        if (tutorialSeen)
        {
            // DontDestroyOnLoad keeps the marker through any SceneManager.LoadScene a test
            // triggers later.
            UnityEngine.Object.DontDestroyOnLoad(new GameObject("NoT"));
        }
    }

    static void Steps(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Step();
        }
    }

    static T Find<T>() where T : class
    {
        // First throws InvalidOperationException if the running scene has no object of type T.
        return Engine.FindAll<T>().First();
    }

    static string Text(string name)
    {
        // A label no script has written yet reads as null, which LapCountsOnlyFinishAfterHalf
        // checks.
        return GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;
    }

    static Rigidbody2D Body(Component c)
    {
        return c.GetComponent<Rigidbody2D>();
    }

    // Puts a car, which faces +x, at a spot with a velocity.
    static void Place(Component c, float x, float y, float vx, float vy = 0)
    {
        c.transform.position = new Vector3(x, y, 0);
        // Only position and velocity change; the heading stays as it was, so callers that need one
        // set rotation.angle themselves.
        Body(c).velocity = new Vector2(vx, vy);
    }

    // Drives a car through a trigger box and out again.
    static void Cross(Component c, string box)
    {
        Vector3 p = GameObject.Find(box).transform.position;
        // The car sits at rest on the box centre for one step so the trigger sees it enter, then
        // jumps to x -10 on the same y for one step so it leaves; a box at (0, -23) gives (0,
        // -23), then (-10, -23).
        Place(c, p.x, p.y, 0);
        Engine.Step();
        Place(c, -10, p.y, 0);
        Engine.Step();
    }

    // The fastest that a car, which faces +x, moves back along x in the steps.
    static float BackOffSpeed(Component c, int steps)
    {
        float fastest = 0;
        for (int i = 0; i < steps; i++)
        {
            float x = c.transform.position.x;
            Engine.Step();
            // Backward speed is x lost per step over the step time: from 39.00 to 38.96 with a
            // step of 0.02 gives 2; forward motion gives a negative value, so fastest never drops
            // below 0.
            fastest = Math.Max(fastest, (x - c.transform.position.x) / Time.fixedDeltaTime);
        }
        return fastest;
    }

    static int Count(string name)
    {
        // Names must match exactly, so copies need the "(Clone)" suffix.
        return Engine.objects.Count(o => o.name == name);
    }

    [Fact]
    public void FreePlayCarSpeedsUpToMaxSpeedSteersAndDrifts()
    {
        Load("track1");
        car player = Find<car>();
        float top = 0;
        for (int i = 0; i < 150; i++)
        {
            Engine.Step();
            top = Math.Max(top, Body(player).velocity.magnitude);
        }
        // Over 150 steps the top speed must reach at least 95% of maxSpeed without exceeding it.
        Assert.InRange(top, 0.95f * player.maxSpeed, player.maxSpeed);

        // Degrees turned anticlockwise in three steps of input, from a settled heading.
        float Turn(float touchX, params KeyCode[] keys)
        {
            // Each call restarts from the same spot moving +x at speed 9; a heading angle of -90
            // points along +x, and 30 steps let it settle before input.
            Place(player, -10, -20, 9);
            player.transform.rotation.angle = -90;
            Steps(30);
            float heading = player.transform.rotation.angle;
            Input.keys.UnionWith(keys);
            // A negative touchX stands for no touch.
            Input.touches = touchX < 0 ? new Touch[0] : new[] { new Touch { position = new Vector2(touchX, 0) } };
            Steps(3);
            Input.keys.Clear();
            Input.touches = new Touch[0];
            return player.transform.rotation.angle - heading;
        }
        Assert.True(Turn(-1, KeyCode.RightArrow) < 0);
        Assert.True(Turn(-1, KeyCode.LeftArrow) > 0);
        // A touch on the right quarter of the screen turns clockwise, so the angle falls; the left
        // quarter turns anticlockwise.
        Assert.True(Turn(Screen.width * 0.75f) < 0);
        Assert.True(Turn(Screen.width * 0.25f) > 0);
        // With both keys held, right wins.
        Assert.True(Turn(-1, KeyCode.LeftArrow, KeyCode.RightArrow) < 0);

        // Holding left for 15 steps at speed 9.8 must leave exactly one new skid mark under the
        // car and a squeal; 100 steps later the squeal is silent and the mark lies more than 5
        // units behind.
        Place(player, -25, 16, 9.8f);
        int skids = Count("skid marks(Clone)");
        Input.keys.Add(KeyCode.LeftArrow);
        Steps(15);
        Input.keys.Clear();
        Steps(5);
        GameObject skid = Engine.objects.Last(o => o.name == "skid marks(Clone)");
        Assert.Equal(skids + 1, Count("skid marks(Clone)"));
        Assert.True(Vector3.Distance(skid.transform.position, player.transform.position) < 0.25f);
        Assert.True(player.tireSqueel.volume > 0);
        Steps(100);
        Assert.Equal(0, player.tireSqueel.volume);
        Assert.True(Vector3.Distance(skid.transform.position, player.transform.position) > 5);
    }

    [Fact]
    public void CarFacingAWallBacksOffThenDrivesOnAndCrashesAtMostOnceASecondOutsideThePit()
    {
        Load("track1");
        car player = Find<car>();
        Steps(60);
        // Driving down at speed 9 from (5, -24) for 20 steps must spawn no crash sound.
        Place(player, 5, -24, 0, -9);
        Steps(20);
        Assert.Equal(0, Count("crash(Clone)"));

        Place(player, 39, -20, 9);
        Steps(8);
        AudioSource crash = GameObject.Find("crash(Clone)").GetComponent<AudioSource>();
        Assert.True(crash.isPlaying);
        // A hit on the wall at speed 9 plays a crash with volume between 0.45 and 0.5.
        Assert.InRange(crash.volume, 9 / 20f, 10 / 20f);
        // A second hit 8 steps later must not add a second crash object.
        Place(player, 39, -20, 9);
        Steps(8);
        Assert.Equal(1, Count("crash(Clone)"));

        // Kept facing the wall, it waits, backs off no faster than speed 2, then drives on.
        Steps(100);
        Assert.True(player.transform.position.x > 39.9f);
        Assert.InRange(BackOffSpeed(player, 130), 1.9f, 2.1f);
        Assert.True(player.transform.position.x < 38 && Body(player).velocity.x < 0);
        Steps(70);
        Assert.True(Body(player).velocity.x > 0);
    }

    [Fact]
    public void LapCountsOnlyFinishAfterHalf()
    {
        Load("track1");
        car player = Find<car>();
        // One step lets the scene's scripts start before the crossings.
        Steps(1);
        Cross(player, "Finish");
        Assert.Null(Text("laps"));
        Cross(player, "Half");
        Cross(player, "Finish");
        Assert.Equal("lap : 1", Text("laps"));
        Cross(player, "Finish");
        Assert.Equal("lap : 1", Text("laps"));
    }

    [Fact]
    public void PitStopHoldsPitSpeedPinsTheCarAtFinishAndGoReleasesIt()
    {
        Load("track1");
        car player = Find<car>();
        Animator camera = GameObject.Find("camera").GetComponent<Animator>();
        Steps(60);
        // Setting halfway stands in for crossing Half, so the pit finish counts as a lap.
        player.halfway = true;
        Place(player, -8, -23.5f, 9.8f);
        Steps(30);
        // After 30 steps in the pit the speed stays between pitSpeed and 7.
        Assert.InRange(Body(player).velocity.magnitude, player.pitSpeed, 7);
        Steps(50);
        // Over the next 20 steps the car must not move, and it must be pinned within 0.5 of x 0.
        Vector3 pinned = player.transform.position;
        Steps(20);
        Assert.Equal(pinned, player.transform.position);
        Assert.InRange(pinned.x, -0.5f, 0.5f);
        Assert.True(camera.GetBool("Up"));
        Assert.All(Find<Manager>().MainButtonsUI, b => Assert.True(b.GetComponent<Animator>().GetBool("pause")));
        Assert.Equal("lap : 1", Text("laps"));

        // endPause is the go signal; 30 steps later the camera and buttons are back, the lap label
        // reads 0 and the car has moved on more than a unit.
        player.endPause();
        Steps(30);
        Assert.False(camera.GetBool("Up"));
        Assert.All(Find<Manager>().MainButtonsUI, b => Assert.False(b.GetComponent<Animator>().GetBool("pause")));
        Assert.Equal("lap : 0", Text("laps"));
        Assert.True(player.transform.position.x > pinned.x + 1);
    }

    [Fact]
    public void ChallengeRaceHoldsCountsLapsPlacesAndPaysOnTrack1()
    {
        Load("challenge");
        ChalangeCar player = Find<ChalangeCar>();
        Vector3 start = player.transform.position;
        // For 174 steps the car is held at the start; by 184 it has left it.
        Steps(174);
        Assert.Equal(start, player.transform.position);
        Assert.Equal("lap : 1/2", Text("laps"));
        Steps(10);
        Assert.NotEqual(start, player.transform.position);
        // Held facing a wall, it backs off no faster than speed 2.
        Place(player, 39, -20, 9);
        Assert.InRange(BackOffSpeed(player, 300), 1.9f, 2.1f);

        Cross(player, "Half");
        Cross(player, "Finish");
        Assert.Equal("lap : 2/2", Text("laps"));
        Assert.True(GameObject.Find("lap").GetComponent<AudioSource>().isPlaying);

        AICarControl rival = Find<AICarControl>();
        // With one target lap, a single Half and Finish crossing completes the rival, so it
        // finishes before the player and the player places 2nd.
        rival.TargetLaps = 1;
        Cross(rival, "Half");
        Cross(rival, "Finish");
        Cross(player, "Half");
        Cross(player, "Finish");
        Assert.Equal("2nd", Text("finish screen"));
        Assert.True(GameObject.Find("finish").GetComponent<AudioSource>().isPlaying);

        float finished = Time.time;
        // Steps until the scene leaves the challenge, capped at 300 steps; the switch must come
        // 3.9 to 4.1 seconds after finishing.
        for (int i = 0; i < 300 && Engine.scene == "challenge"; i++)
        {
            Engine.Step();
        }
        Assert.Equal("track1", Engine.scene);
        Assert.InRange(Time.time - finished, 3.9f, 4.1f);
        // The pack left behind sits at x 2, the position CoinPackPaysItsPlacesCoinsOnce shows
        // paying 50 coins.
        Assert.Equal(2, GameObject.Find("addCoins_").transform.position.x);
    }

    [Fact]
    public void CoinPackPaysItsPlacesCoinsOnce()
    {
        Load("track1");
        Steps(1);
        // One step has written the label "coins : N"; the number after " : " is the starting
        // balance.
        int coins = int.Parse(Text("coins").Split(" : ")[1]);
        GameObject pack = new GameObject("addCoins_");
        pack.transform.position = new Vector2(2, 0);
        UnityEngine.Object.DontDestroyOnLoad(pack);
        SceneManager.LoadScene("track1");
        Steps(2);
        Assert.Equal("coins : " + (coins + 50), Text("coins"));
        // A second load with the same kept pack must not pay again.
        SceneManager.LoadScene("track1");
        Steps(2);
        Assert.Equal("coins : " + (coins + 50), Text("coins"));
    }

    [Fact]
    public void RivalsHoldThenDriveNodeToNodeAndEachFinishCountsOnce()
    {
        Load("challenge");
        AICarControl rival = Find<AICarControl>();
        AICar driver = rival.GetComponent<AICar>();
        rival.TargetLaps = 1;
        Vector3 start = rival.transform.position;
        Steps(174);
        Assert.Equal(start, rival.transform.position);

        List<int> visited = new List<int>();
        // Runs up to 2000 steps until the first lap ends, recording each change of target node;
        // LastOrDefault gives 0 on the empty list, so a start at node 0 is not recorded and the
        // expected order begins at 1.
        for (int i = 0; i < 2000 && rival.lapsDone == 0; i++)
        {
            Engine.Step();
            if (visited.LastOrDefault() != driver.currentNode)
            {
                visited.Add(driver.currentNode);
            }
        }
        Assert.Equal(new[] { 1, 2, 3, 0 }, visited);
        Assert.Equal(1, Find<ChalangeCar>().carsCompleted);
        // A further crossing raises lapsDone to 2 but must not count the rival as completing
        // again.
        Cross(rival, "Half");
        Cross(rival, "Finish");
        Assert.Equal(2, rival.lapsDone);
        Assert.Equal(1, Find<ChalangeCar>().carsCompleted);

        // Driven at a wall, it backs off no faster than speed 2.
        driver.nodes[driver.currentNode].position = new Vector3(60, -20, 0);
        Place(rival, 39, -20, 9);
        rival.transform.rotation.angle = -90;
        Assert.InRange(BackOffSpeed(rival, 200), 1.9f, 2.1f);
    }

    [Fact]
    public void CameraClosesTightnessOfTheGapAtZMinus100()
    {
        Load("track1");
        CamFollow follow = Find<CamFollow>();
        Steps(100);
        Vector3 camera = follow.transform.position;
        Vector3 player = follow.player.transform.position;
        Engine.Step();
        // One step must move the camera by tightness times its gap to the player's x, y at z -100:
        // with tightness 0.1 and a gap of 10 on x it moves 1. The player position is read before
        // the step.
        Vector3 expected = camera + (new Vector3(player.x, player.y, -100) - camera) * follow.tightness;
        Assert.True(Vector3.Distance(expected, follow.transform.position) < 1e-4f);
    }

    [Fact]
    public void MusicStartsAfterTimeTillStart()
    {
        Load("track1");
        AudioSource music = GameObject.Find("music").GetComponent<AudioSource>();
        // The music must still be silent after 99 steps and playing by step 101.
        Steps(99);
        Assert.False(music.isPlaying);
        Steps(2);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void TutorialClickLoadsTrack1AndOnlyASavedTutorialKeepsThePlayerThere()
    {
        foreach (bool save in new[] { true, false })
        {
            // Loading with false leaves out the tutorial-seen marker, so the tutorial scene runs.
            Load("tutorial", false);
            Find<Tutorial>().saveGameB = save;
            Steps(1);
            Assert.Equal("tutorial", Engine.scene);
            Input.click = true;
            Steps(1);
            Assert.Equal("track1", Engine.scene);
            Steps(1);
            // One step after the switch to track1, only a saved tutorial keeps the player there;
            // unsaved, the scene goes back to the tutorial.
            Assert.Equal(save ? "track1" : "tutorial", Engine.scene);
        }
    }

    [Fact]
    public async Task ListedReferalIsUploadedAndReadBackAnUnlistedOneIsNot()
    {
        string store = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // Port 0 lets the server take a free port, and the random store folder starts empty.
        WebApplication server = ReferalServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--store", store });
        await server.StartAsync();
        // Setting http_proxy before any request sends the WWW stub's HttpClient requests to the
        // test server.
        Environment.SetEnvironmentVariable("http_proxy", server.Urls.First());
        Load("track1");
        upload referals = Find<upload>();

        // An unlisted code returns false and writes nothing; a listed one returns true and uploads
        // asynchronously, so steps run until done or 30 real seconds pass.
        Assert.False(referals.uploadReferal("NOBODY"));
        Assert.Empty(Directory.GetFiles(store));
        Assert.True(referals.uploadReferal("SPEEDY"));
        Stopwatch clock = Stopwatch.StartNew();
        while (!referals.done && clock.Elapsed.TotalSeconds < 30)
        {
            Engine.Step();
        }
        Assert.True(referals.done);
        Assert.False(referals.failed);
        string file = Assert.Single(Directory.GetFiles(store));
        // The stored file has a six-character uppercase letter or digit name with .xml, and holds
        // exactly the referal element.
        Assert.Matches("^[A-Z0-9]{6}\\.xml$", Path.GetFileName(file));
        Assert.Equal("<referals>SPEEDY</referals>", File.ReadAllText(file));
        await server.StopAsync();
    }
}
