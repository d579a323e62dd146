// The engine's part for a player at a terminal: it starts on track1, reads one command a line from
// standard input, feeds it to the game as the player's input, steps time, and prints what is on
// screen after each command.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main()
    {
        // The builders must be registered first: Engine.Start looks the scene name up in
        // Engine.sceneBuilders, and a name with no builder throws.
        Scenes.Register();
        Engine.Start("track1");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A blank or all-space line has no words, so it is skipped and gets no status line.
            if (words.Length == 0)
            {
                continue;
            }
            switch (words[0])
            {
                case "left":
                case "right":
                    // The arrow is held for the given number of steps and then let go. At 0.02 s a
                    // step, "left 50" turns for one second. A missing or non-numeric count throws
                    // here, and the program ends.
                    KeyCode key = words[0] == "left" ? KeyCode.LeftArrow : KeyCode.RightArrow;
                    Input.keys.Add(key);
                    Steps(int.Parse(words[1]));
                    Input.keys.Remove(key);
                    break;
                case "touch":
                    // One touch at the given screen x (Screen.width is 800 here), held for the
                    // given steps and then cleared; y is always 0.
                    Input.touches = new[] { new Touch { position = new Vector2(float.Parse(words[1]), 0) } };
                    Steps(int.Parse(words[2]));
                    Input.touches = new Touch[0];
                    break;
                case "wait":
                    Steps(int.Parse(words[1]));
                    break;
                case "click":
                    // Engine.Step clears Input.click at the end of the step, so a click lasts
                    // exactly this one step.
                    Input.click = true;
                    Engine.Step();
                    break;
                case "go":
                    // Ends the pause of the first car found, if there is one; with none, the step
                    // still runs.
                    Engine.FindAll<car>().FirstOrDefault()?.endPause();
                    Engine.Step();
                    break;
                case "load":
                    // LoadScene only records the name. The swap happens at the end of this step,
                    // so the status line already shows the new scene.
                    SceneManager.LoadScene(words[1]);
                    Engine.Step();
                    break;
                case "referal":
                    upload referals = Engine.FindAll<upload>().FirstOrDefault();
                    if (referals == null)
                    {
                        Console.WriteLine("no referral screen in " + Engine.scene);
                        break;
                    }
                    bool listed = referals.uploadReferal(words[1]);
                    Console.WriteLine("referal " + words[1] + ": " + listed);
                    if (listed)
                    {
                        // Steps one frame at a time until the upload's done flag is set, then
                        // prints it together with failed.
                        while (!referals.done)
                        {
                            Engine.Step();
                        }
                        Console.WriteLine("referal done: " + referals.done + ", failed: " + referals.failed);
                    }
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
            // A status line follows every non-blank line, unknown commands included.
            Status();
        }
    }

    /// <summary>
    /// A count of zero or less runs no step.
    /// </summary>
    static void Steps(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Step();
        }
    }

    // The scene, the time, the player car's position, heading, speed and squeal, and what is on
    // screen: texts, slid-in buttons, the raised camera and the rivals with their laps.
    static void Status()
    {
        string line = Engine.scene + " t=" + Time.time.ToString("0.00");
        // The cast to MonoBehaviour gives both sides of ?? one type: a car in track1, a
        // ChalangeCar in challenge. In tutorial there is neither, and player is null.
        MonoBehaviour player = (MonoBehaviour)Engine.FindAll<car>().FirstOrDefault() ?? Engine.FindAll<ChalangeCar>().FirstOrDefault();
        if (player != null)
        {
            // Brings any angle into 0..360: -90 gives (-90 + 360) % 360 = 270, and 450 gives (90 +
            // 360) % 360 = 90.
            float heading = (player.transform.rotation.angle % 360 + 360) % 360;
            // The first AudioSource on the car is the tire squeal that Scenes.Car adds; the crash
            // sound is on its own object.
            line += " car " + (Vector2)player.transform.position + " heading " + heading.ToString("0")
                + " speed " + player.GetComponent<Rigidbody2D>().velocity.magnitude.ToString("0.0")
                + " squeal " + player.GetComponent<AudioSource>().volume.ToString("0.00");
        }
        // FindAll covers active objects only, so the finish screen shows only once it is set
        // active; texts never set are skipped.
        foreach (TextMeshProUGUI text in Engine.FindAll<TextMeshProUGUI>().Where(t => t.text != null))
        {
            line += " | " + text.text;
        }
        foreach (Animator animator in Engine.FindAll<Animator>())
        {
            // GetBool gives false for a name never set, so animators without these bools add
            // nothing.
            if (animator.GetBool("pause"))
            {
                line += " | " + animator.gameObject.name + " in";
            }
            if (animator.GetBool("Up"))
            {
                line += " | camera up";
            }
        }
        foreach (AICarControl rival in Engine.FindAll<AICarControl>())
        {
            line += " | " + rival.gameObject.name + " " + (Vector2)rival.transform.position + " laps " + rival.lapsDone;
        }
        Console.WriteLine(line);
    }
}
