// The host's part, which the Unity engine plays in the game: the scenes that the scripts name, laid
// out as the editor would lay them, with the values that a scene sets. There is no art: objects
// have no sprites.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public static class Scenes
{
    public const int wallLayer = 8;

    public static void Register()
    {
        Engine.sceneBuilders["track1"] = track1;
        Engine.sceneBuilders["tutorial"] = tutorial;
        Engine.sceneBuilders["challenge"] = challenge;
    }

    public static GameObject Make(string name, float x, float y)
    {
        GameObject o = new GameObject(name);
        o.transform.position = new Vector3(x, y, 0);
        return o;
    }

    public static void Box(string name, float x, float y, float width, float height, bool trigger)
    {
        GameObject o = Make(name, x, y);
        o.layer = trigger ? 0 : wallLayer;
        BoxCollider2D box = o.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
    }

    static TextMeshProUGUI Text(string name)
    {
        return Make(name, 0, 0).AddComponent<TextMeshProUGUI>();
    }

    static AudioSource Sound(string name)
    {
        return Make(name, 0, 0).AddComponent<AudioSource>();
    }

    // A ring: outer walls round 80 by 50 and an island of 60 by 30, so the road is 10 wide. Cars go
    // round anticlockwise from the start line at the bottom; Half is at the top.
    static void Track()
    {
        Box("Wall", 0, 25.5f, 82, 1, false);
        Box("Wall", 0, -25.5f, 82, 1, false);
        Box("Wall", -40.5f, 0, 1, 52, false);
        Box("Wall", 40.5f, 0, 1, 52, false);
        Box("Island", 0, 0, 60, 30, false);
        Box("Finish", 0, -20, 1, 12, true);
        Box("Half", 0, 20, 1, 12, true);
    }

    // A car on car, ChalangeCar or AICarControl, which share their handling's fields; it faces
    // along the bottom straight, and its skid marks spawn where it is.
    public static T Car<T>(string name, float x, float y) where T : MonoBehaviour, new()
    {
        GameObject o = Make(name, x, y);
        o.transform.rotation = Quaternion.Euler(0, 0, -90);
        Rigidbody2D rb = o.AddComponent<Rigidbody2D>();
        rb.mass = 0.05f;
        dynamic c = o.AddComponent<T>();
        c.rb = rb;
        c.acselleration = 25;
        c.maxSpeed = 10;
        c.pitSpeed = 4;
        c.turnSpeed = 40;
        c.driftDrag = 0.05f;
        c.minDriftDrag = 0.2f;
        c.turnDrag = 50;
        c.DriftTurn = 0.05f;
        c.tractionThreshhold = 100;
        c.maxTurnSpeed = 180;
        c.straightener = 0.5f;
        c.skidMarks = GameObject.Find("skid marks") ?? Make("skid marks", 0, 0);
        c.skidMarksSpawn = o.transform;
        c.wall = 1 << wallLayer;
        c.tireSqueel = o.AddComponent<AudioSource>();
        return (T)c;
    }

    static GameObject Button(string name)
    {
        GameObject button = Make(name, 0, 0);
        button.AddComponent<Animator>();
        return button;
    }

    public static void track1()
    {
        Track();
        Box("Pit", 0, -23.5f, 24, 3, true);
        car player = Car<car>("car", -10, -20);
        player.left = KeyCode.LeftArrow;
        player.right = KeyCode.RightArrow;
        player.crash = Sound("crash").gameObject;
        GameObject cam = Make("camera", -10, -20);
        CamFollow follow = cam.AddComponent<CamFollow>();
        follow.tightness = 0.1f;
        follow.player = player.gameObject;
        player.cameraAnim = cam.AddComponent<Animator>();
        Manager manager = Make("manager", 0, 0).AddComponent<Manager>();
        manager.MainButtonsUI = new[] { Button("go button"), Button("challenge button") };
        manager.lapCountUI = Text("laps");
        manager.coinsUI = Text("coins");
        manager.placeCoins = new[] { 100, 50, 20 };
        manager.tutorialScene = "tutorial";
        player.manager = manager;
        Sound("music").gameObject.AddComponent<MusicStart>().timeTillStart = 2;
        Make("referals", 0, 0).AddComponent<upload>();
    }

    public static void tutorial()
    {
        Tutorial tutorial = Make("tutorial", 0, 0).AddComponent<Tutorial>();
        tutorial.nextScene = "track1";
        tutorial.saveGameB = true;
    }

    // The player and two rivals, all held still at the start, race two laps.
    public static void challenge()
    {
        Track();
        ChalangeCar player = Car<ChalangeCar>("car", -10, -17);
        player.left = KeyCode.LeftArrow;
        player.right = KeyCode.RightArrow;
        player.paused = true;
        player.TargetLaps = 2;
        player.crash = Sound("crash").gameObject;
        GameObject finish = Make("finish screen", 0, 0);
        player.positionUI = finish.AddComponent<TextMeshProUGUI>();
        finish.SetActive(false);
        player.finish = finish;
        player.lapCountUI = Text("laps");
        player.lapComplete = Sound("lap");
        player.raceFinish = Sound("finish");
        List<Transform> nodes = new List<Transform>
        {
            Make("node", 35, -20).transform,
            Make("node", 35, 20).transform,
            Make("node", -35, 20).transform,
            Make("node", -35, -20).transform
        };
        for (int i = 1; i <= 2; i++)
        {
            AICarControl rival = Car<AICarControl>("rival " + i, -10 - 4 * i, -17 - 2 * i);
            rival.paused = true;
            rival.car = player.transform;
            rival.TargetLaps = 2;
            rival.gameObject.AddComponent<AICar>().nodes = nodes;
        }
    }
}
