/*
 * Drives the player's car in a race against AI cars and shows the result. Each FixedUpdate reads
 * touch and keys into left and right flags. It then runs wall rays, engine force, a drift or grip
 * branch chosen by slip, and speed and spin caps. The reverse coroutine shares onWall and
 * reversing with FixedUpdate. AI cars add to carsCompleted as they finish; when this car finishes,
 * that count sets its place, which is shown at once, and EndRace later leaves a coin marker for
 * places 1 to 3 and loads the track1 scene.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ChalangeCar : MonoBehaviour
{
    bool leftBtn;
    bool rightBtn;
    public KeyCode left;
    public KeyCode right;
    public Rigidbody2D rb;
    public float acselleration;
    public float maxSpeed;
    public float pitSpeed;
    public bool paused;
    public float turnSpeed;
    public float driftDrag;
    public float minDriftDrag;
    public float turnDrag;
    public float DriftTurn;
    public float tractionThreshhold;
    public float maxTurnSpeed;
    public float straightener;
    public GameObject skidMarks;
    public Transform skidMarksSpawn;
    GameObject currentSkidMarks;
    public LayerMask wall;
    bool onWall;
    bool reversing;
    public bool halfway;
    Vector3 pausePosition;
    public AudioSource tireSqueel;
    public int lapsDone;
    public int TargetLaps;
    public int carsCompleted;
    public GameObject finish;
    public TextMeshProUGUI positionUI;
    int position;
    public TextMeshProUGUI lapCountUI;
    public AudioSource lapComplete;
    public AudioSource raceFinish;
    public GameObject crash;
    float lastCrashTime;
    // Start is called before the first frame update
    void Start()
    {
        // Until paused clears, 3.5 seconds on, there is no engine force or steering torque. The
        // lap label starts at 1 of TargetLaps.
        Invoke("unPause", 3.5f);
        lapCountUI.text = "lap : " + 1 + "/" + TargetLaps;
    }

    void unPause()
    {
        paused = false;
    }
    void limitVelocoty(float max)
    {
        if (Vector3.Magnitude(rb.velocity) > max)
        {
            Vector3 maxVelocity = rb.velocity.normalized;
            maxVelocity *= max;
            rb.velocity = maxVelocity;
        }
    }
    void FixedUpdate()
    {
        // Any of three rays ahead hitting the wall layer starts reverse; the reversing flag keeps
        // a second coroutine from starting.
        if (Physics2D.Raycast((transform.position + new Vector3(0, .5f, 0)), transform.up, 1, wall) ||
            Physics2D.Raycast((transform.position + new Vector3(0, -.5f, 0)), transform.up, 1, wall) ||
            Physics2D.Raycast(transform.position, transform.up, 2, wall))
        {
            if (!reversing)
            {
                StartCoroutine(reverse());
            }
        }
        if (!onWall && !paused)
        {
            // Below the cap the force is acselleration times fixedDeltaTime, for example 20 times
            // 0.02 = 0.4; within that much of maxSpeed only the remaining gap is pushed.
            if (rb.velocity.magnitude + (acselleration * Time.fixedDeltaTime) > maxSpeed)
            {
                if (rb.velocity.magnitude < maxSpeed)
                {
                    rb.AddForce(transform.up * (maxSpeed - rb.velocity.magnitude));
                }
            }
            else
            {
                rb.AddForce(transform.up * (acselleration * Time.fixedDeltaTime));
            }


        }

        // Flags are rebuilt from scratch each step: the first touch steers by screen half, then
        // the right key, or else the left key, can add a flag. If both end up set, left wins
        // below.
        leftBtn = false;
        rightBtn = false;
        if (Input.touches.Length > 0)
        {
            Touch theTouch = Input.touches[0];
            if (theTouch.position.x > Screen.width / 2)
            {
                rightBtn = true;
            }
            else
            {
                leftBtn = true;
            }
        }
        if (Input.GetKey(right))
        {
            rightBtn = true;
        }
        else if (Input.GetKey(left))
        {
            leftBtn = true;
        }
        bool noSteerInput = false;
        float velocityDirecitonTowardsCarTurn = Vector3.Angle(transform.up, Vector3.Normalize(rb.velocity));
        if (!onWall)
        {
         // Slip 200, threshold 100 and maxSpeed 10 give (100 / 40) / 10 = 0.25; below the
         // threshold the result is negative.
         tireSqueel.volume =
                ((((velocityDirecitonTowardsCarTurn * rb.velocity.magnitude) -
                (tractionThreshhold)) / 40) / maxSpeed);

        }

        if ((velocityDirecitonTowardsCarTurn * rb.velocity.magnitude) >= tractionThreshhold && !onWall)
        {
            rb.angularDrag = 0;
                float correctedVelocityTurn = 0;
                if (!paused)
                {
                    if (leftBtn)
                    {
                        // Drift steering scales with slip: DriftTurn 0.05 at 30 degrees gives 2.5
                        // instead of 1.
                        correctedVelocityTurn = 1 + DriftTurn * velocityDirecitonTowardsCarTurn;

                    }
                    else if (rightBtn)
                    {
                        correctedVelocityTurn = -1 + -1 * DriftTurn * velocityDirecitonTowardsCarTurn;

                    }
                    else
                    {
                        noSteerInput = true;
                    }
                }
                rb.AddTorque(correctedVelocityTurn * Time.fixedDeltaTime * turnSpeed);
                // At 30 degrees with driftDrag 0.01 and minDriftDrag 0.2, drag is 0.3 + 0.2 + 0.5
                // = 1.0.
                rb.drag = (velocityDirecitonTowardsCarTurn * driftDrag) + minDriftDrag + .5f;
                if (currentSkidMarks == null)
                {
                    currentSkidMarks = Instantiate(skidMarks, skidMarksSpawn.position, skidMarksSpawn.rotation);
                }
                else
                {
                    currentSkidMarks.transform.position = skidMarksSpawn.position;
                    currentSkidMarks.transform.rotation = skidMarksSpawn.rotation;
                }
            }
        
        else
        {
            float correctedVelocityTurn = 0;
            rb.angularDrag = 0;
            if (!paused)
            {

                if (leftBtn)
                {
                    correctedVelocityTurn = 1;


                }
                else if (rightBtn)
                {
                    correctedVelocityTurn = -1;
                }
                else
                {
                    noSteerInput = true;
                }
            }
            rb.AddTorque(correctedVelocityTurn * Time.fixedDeltaTime * turnSpeed);
            rb.drag = .5f;
            // Only the first grip step after a drift runs this: the mark is released in place, and
            // sideways velocity is cut by the straightener fraction while the forward part is
            // kept.
            if (currentSkidMarks != null)
            {
                currentSkidMarks = null;
                float velocityDirectionAmmount = Vector3.Dot(transform.up, rb.velocity);
                rb.velocity = Vector2.Lerp(rb.velocity, new Vector2(transform.up.x, transform.up.y) * velocityDirectionAmmount, straightener);


            }
        }
        limitVelocoty(maxSpeed);



        // With no button held, turnDrag is added on top to damp the spin.
        if (noSteerInput) { rb.angularDrag = rb.drag + turnDrag; } else { rb.angularDrag = rb.drag; }



        if (rb.angularVelocity > maxTurnSpeed)
        {
            rb.angularVelocity = maxTurnSpeed;
        }
        if (rb.angularVelocity < maxTurnSpeed * -1)
        {
            rb.angularVelocity = maxTurnSpeed * -1;
        }
    }
    /// <summary>
    /// The wait phase makes up to 30 checks 0.1 s apart, 3 seconds in all; if all three rays clear,
    /// the coroutine ends without setting onWall.
    /// </summary>
    IEnumerator reverse()
    {
        reversing = true;
        for (int i = 0; i < 30; i++)
        {
            if (!Physics2D.Raycast((transform.position + new Vector3(0, .5f, 0)), transform.up, 2, wall) &&
                !Physics2D.Raycast((transform.position + new Vector3(0, -.5f, 0)), transform.up, 2, wall) &&
                !Physics2D.Raycast(transform.position, transform.up, 2, wall))
            {
                reversing = false;
                yield break;
            }
            yield return new WaitForSeconds(.1f);
        }

        onWall = true;

        // timeRunnung counts 0.02 per pass, so this loop ends after about 125 passes even if the
        // ray still hits.
        float timeRunnung = 0;
        while (Physics2D.Raycast((transform.position), transform.up, 2.5f, wall) && timeRunnung < 2.5f)
        {
            timeRunnung += .02f;
            yield return new WaitForSeconds(.02f);
            rb.AddForce(transform.up * -.1f);
            limitVelocoty(2);
        }
        // The fixed tail makes 25 more backward pushes (0.5 s), then 25 forward ones (0.5 s),
        // before control returns.
        for (int i = 0; i < 25; i++)
        {
            yield return new WaitForSeconds(.02f);
            rb.AddForce(transform.up * -.1f);
            limitVelocoty(2);
        }
        for (int i = 0; i < 25; i++)
        {
            yield return new WaitForSeconds(.02f);
            rb.AddForce(transform.up * .08f);
            limitVelocoty(2);

        }
        onWall = false;
        reversing = false;
    }
  
    private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.name == "Half")
        {
            halfway = true;
        }
        // Finish counts only when Half was hit since the last lap.
        if (col.gameObject.name == "Finish" && halfway)
        {

            lapsDone++;
            if (TargetLaps == lapsDone)
            {
                finish.SetActive(true);
                // carsCompleted is raised by each AI car that reached its own target first, so
                // with two ahead the place is 3 and shows "3rd"; places above 6 leave the text
                // unchanged.
                position = carsCompleted + 1;
                if (position==1)
                {
                    positionUI.text = "1st";
                }
                if (position == 2)
                {
                    positionUI.text = "2nd";
                }
                if (position == 3)
                {
                    positionUI.text = "3rd";
                }
                if (position == 4)
                {
                    positionUI.text = "4th";
                }
                if (position == 5)
                {
                    positionUI.text = "5th";
                }
                if (position == 6)
                {
                    positionUI.text = "6th";
                }
                Invoke("EndRace", 4);
                raceFinish.Play();
            }
            else { lapCountUI.text = "lap : " + (lapsDone+1) + "/" + TargetLaps;
                lapComplete.Play();
            

            }
       



            halfway = false;
        }

    }

    void OnCollisionEnter2D(Collision2D col)
    {
        // slam is the relative velocity along the contact normal; 10 gives a crash sound at volume
        // 0.5, and hits within a second of the last are silent.
        float slam = Vector3.Dot(col.contacts[0].normal, col.relativeVelocity);
        if (slam > 3 && Time.time > lastCrashTime + 1)
        {
            lastCrashTime = Time.time;
            GameObject crashSound = Instantiate(crash);
            crashSound.GetComponent<AudioSource>().volume = (slam / 20);
            crashSound.GetComponent<AudioSource>().Play();
        }
    }

    void EndRace()
    {
            // Places 1 to 3 leave a persistent object named addCoins_ whose x position carries the
            // place into the next scene.
            if (position < 4)
            {
                GameObject coinPack = Instantiate(new GameObject());
                coinPack.name = ("addCoins_");
                coinPack.transform.position = new Vector2(position, 0.0f);
                DontDestroyOnLoad(coinPack);
            }
            SceneManager.LoadScene("track1");



    }
}
