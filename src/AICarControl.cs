/*
 * Drives an AI car with 2D physics from left and right flags set by another component. Each
 * FixedUpdate casts rays ahead for walls, applies engine force, picks a drift or grip branch from
 * how far velocity points away from the heading, then caps speed and spin. The reverse coroutine
 * shares onWall and reversing with FixedUpdate; while onWall is set the engine is off and only
 * plain steering runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AICarControl : MonoBehaviour
{
    public bool leftBtn;
    public bool rightBtn;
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
    public Transform car;
    public int lapsDone;
    public int TargetLaps;

    // Start is called before the first frame update
    void Start()
    {
        // paused blocks engine force and zeroes steering torque until this fires 3.5 seconds after
        // Start.
        Invoke("unPause", 3.5f);
    }

    void unPause()
    {
        paused = false;
    }
    /// <summary>
    /// Shrinks velocity to length max while keeping its direction: (6, 8) with max 5 becomes (3,
    /// 4).
    /// </summary>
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
       




        // Side rays start 0.5 units above and below along world y, not the car's own axes, and
        // reach 1 unit; the centre ray reaches 2.
        if (Physics2D.Raycast((transform.position + new Vector3(0, .5f, 0)), transform.up, 1, wall) ||
            Physics2D.Raycast((transform.position + new Vector3(0, -.5f, 0)), transform.up, 1, wall) ||
            Physics2D.Raycast(transform.position, transform.up, 2, wall))
        {
            if (!reversing)
            {
                StartCoroutine(reverse());
            }
        }
        if (!onWall&&!paused)
        {
 
            // Near the cap only the gap is added: speed 9.9, maxSpeed 10, acselleration 20 and a
            // 0.02 s step give a force of 0.1.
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

 

        bool noSteerInput = false;
        float velocityDirecitonTowardsCarTurn = Vector3.Angle(transform.up, Vector3.Normalize(rb.velocity));
        if (!onWall)
        {
            // Slip 200 over a threshold of 100, with maxSpeed 10 and the player car 10 units away,
            // gives (100 / 40 / 10) / 5 = 0.05.
            tireSqueel.volume = 
                ((((velocityDirecitonTowardsCarTurn * rb.velocity.magnitude) - 
                (tractionThreshhold)) / 40) / maxSpeed)/(Vector2.Distance(transform.position,this.car.position)/2);

        }

        // Slip is angle times speed: 20 degrees at 8 units per second gives 160.
        if ((velocityDirecitonTowardsCarTurn * rb.velocity.magnitude) >= tractionThreshhold && !onWall)
        {
            rb.angularDrag = 0;



                float correctedVelocityTurn = 0;
                if (!paused)
                {
                    if (leftBtn)
                    {
          

                        // DriftTurn 0.05 at 20 degrees turns 1 into 2; positive torque turns
                        // counterclockwise, to the car's left.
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
                    correctedVelocityTurn =1;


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
            rb.drag = 0.5f;
            // Ending a drift leaves the skid mark where it was and pulls velocity toward the
            // heading: (3, 4) facing (0, 1) with straightener 0.5 becomes (1.5, 4).
            if (currentSkidMarks != null)
            {
                currentSkidMarks = null;
                float velocityDirectionAmmount = Vector3.Dot(transform.up, rb.velocity);
                rb.velocity = Vector2.Lerp(rb.velocity, new Vector2(transform.up.x, transform.up.y) * velocityDirectionAmmount, straightener);


            }
        }
        limitVelocoty(maxSpeed);



        // Angular drag follows linear drag, plus turnDrag when no button is held.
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
    /// Checks every 0.1 s for up to 1 second and ends early once all three 2-unit rays are clear;
    /// otherwise it backs off while the centre ray hits, for at most 2.5 s, then makes 25 more
    /// backward pushes and 50 forward ones, capped at 2 units per second.
    /// </summary>
    IEnumerator reverse()
    {
        reversing = true;
        for (int i = 0; i < 10; i++)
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

        float timeRunnung = 0;
        while (Physics2D.Raycast((transform.position), transform.up, 2.5f, wall) && timeRunnung < 2.5f)
        {
            timeRunnung += .02f;
            yield return new WaitForSeconds(.02f);
            rb.AddForce(transform.up * -.1f);
            limitVelocoty(2);
        }
        for (int i = 0; i < 25; i++)
        {
            yield return new WaitForSeconds(.02f);
            rb.AddForce(transform.up * -.1f);
            limitVelocoty(2);
        }
        for (int i = 0; i < 50; i++)
        {
            yield return new WaitForSeconds(.02f);
            rb.AddForce(transform.up * .08f);
            limitVelocoty(2);

        }
        onWall = false;
        reversing = false;
    }
    /// <summary>
    /// A lap counts only when Finish is hit after Half.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.name == "Half")
        {
            halfway = true;
        }
        if (col.gameObject.name == "Finish" && halfway)
        {

               lapsDone++;
            if (TargetLaps == lapsDone)
            {
                // Reported only on the lap that equals TargetLaps; the player car turns
                // carsCompleted + 1 into its finishing place.
                this.car.GetComponent<ChalangeCar>().carsCompleted++;
            }
          
  



            halfway = false;
        }
    }

}
