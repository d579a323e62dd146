/*
 * Drives the player's car around a track that has a pit lane. Each FixedUpdate casts wall rays and
 * applies engine force, which inside the Pit trigger is held near pitSpeed. It then rebuilds
 * steering flags from touch and keys, applies drift or grip steering, then the pit and pause
 * overrides and the speed and spin caps. The reverse coroutine shares onWall and reversing with
 * FixedUpdate. Finishing a lap inside the pit freezes the car and raises the pause UI; endPause
 * undoes both and tells the Manager.
 */
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class car : MonoBehaviour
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
    public Manager manager;
    bool pit;
    Vector3 pausePosition;
    public Animator cameraAnim;
    public AudioSource tireSqueel;
    public GameObject crash;
    float lastCrashTime;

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

            // All three rays reach 2 units here; the side rays sit 0.5 above and below along world
            // y.
            if (Physics2D.Raycast((transform.position + new Vector3(0, .5f, 0)), transform.up, 2, wall) ||
                Physics2D.Raycast((transform.position + new Vector3(0, -.5f, 0)), transform.up, 2, wall) ||
                Physics2D.Raycast(transform.position, transform.up, 2, wall))
            {
                // Only one reverse coroutine runs at a time; reversing covers all of it, the
                // wait before onWall is set included.
                if (!reversing)
                {
                    StartCoroutine(reverse());
                }
            }
            if (!onWall)
            {
                if (!pit)
                {
                    // Outside the pit, maxSpeed 10 at speed 9.7 with a 0.4 step gets a force of
                    // 0.3 instead.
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
                else
                {
                    // In the pit, the full acselleration step is added whenever speed is under
                    // pitSpeed; the lerp further down then holds speed near pitSpeed.
                    if (rb.velocity.magnitude < pitSpeed)
                    {
                        rb.AddForce(transform.up * (acselleration * Time.fixedDeltaTime));
                    }
                }

            }


        // Both flags are cleared and rebuilt each step; touch uses only the first finger, and a
        // held right key takes priority over the left key.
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
            
            // Divides by 20, so slip 200 over threshold 100 at maxSpeed 10 gives 0.5. It is not
            // updated while onWall, so the last volume stays.
            tireSqueel.volume = ((((velocityDirecitonTowardsCarTurn * rb.velocity.magnitude) - 
                (tractionThreshhold)) / 20) / maxSpeed);

        }

        if ((velocityDirecitonTowardsCarTurn * rb.velocity.magnitude) >= tractionThreshhold && !onWall)
        {
                rb.angularDrag = 0;
            float correctedVelocityTurn = 0;
            if (!paused) {

                if (leftBtn)
                {

                    // Drift torque grows with slip: DriftTurn 0.04 at 25 degrees gives 2, against
                    // 1 when gripping.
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
                // At 25 degrees with driftDrag 0.02 and minDriftDrag 0.3, drag is 0.5 + 0.3 + 0.5
                // = 1.3.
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
            if (!paused) {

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
                // Runs only on the first grip step after a drift: the skid mark is left where it
                // was, and sideways velocity shrinks by the straightener fraction.
                if (currentSkidMarks != null)
                {
                    currentSkidMarks = null;
                    // Dot product of facing and velocity: the speed kept along the heading,
                    // negative when moving backwards.
                    float velocityDirectionAmmount = Vector3.Dot(transform.up, rb.velocity);
                    rb.velocity = Vector2.Lerp(rb.velocity, new Vector2(transform.up.x, transform.up.y) * velocityDirectionAmmount, straightener);


                }
            }
            limitVelocoty(maxSpeed);
        // With a 0.02 s step the velocity moves 4 percent of the way to pitSpeed along the heading
        // each step, after the maxSpeed cap.
        if (pit)
        {
            rb.velocity = Vector3.Lerp(rb.velocity,transform.up * pitSpeed, Time.fixedDeltaTime*2);
        }
        // While paused, velocity is zeroed and the car moved back to pausePosition on each physics
        // step; the camera animator's Up flag follows paused.
        if (paused)
        {
            rb.velocity = Vector3.zero;
            transform.position = pausePosition;
            cameraAnim.SetBool("Up", true);
        }
        else
        {
            cameraAnim.SetBool("Up", false);    
        }
       
            // turnDrag is added only when no button is held. While paused, steering input is
            // ignored but noSteerInput stays false, so no extra drag is added.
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
    /// This escape routine checks every 0.1 s for up to 3 seconds and ends if all rays clear.
    /// Otherwise it backs off for up to 2.5 s while the centre ray hits, then makes 25 more
    /// backward pushes and 25 forward ones, all capped at 2 units per second.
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

        float timeRunnung = 0;
        while (Physics2D.Raycast((transform.position),transform.up,2.5f,wall) && timeRunnung < 2.5f)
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
        for (int i = 0; i < 25; i++)
        {
            yield return new WaitForSeconds(.02f);
            rb.AddForce(transform.up * .08f);
            limitVelocoty(2);

        }
        onWall = false;
        reversing = false;
    } private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.name == "Half")
        {
            halfway = true;
        }
        if (col.gameObject.name == "Finish"&&halfway)
        {
            // Crossing Finish inside the pit freezes the car here and sets the pause flag on each
            // main button's animator.
            if (pit)
            {
                paused = true;
                foreach (GameObject button in manager.MainButtonsUI)
                {
                    button.GetComponent<Animator>().SetBool("pause", true);
                }
                pausePosition = transform.position;
            }
            manager.lapComplete();
      

               
            
         
            halfway = false;
        }
        // pit tracks being inside the Pit trigger: it is set on enter and cleared on exit.
        if (col.gameObject.name == "Pit")
        {
            pit = true;
        }
    }
    void OnTriggerExit2D(Collider2D col)
    {
   
        if (col.gameObject.name == "Pit")
        {
            pit = false;
        }
    }
    


    void OnCollisionEnter2D(Collision2D col)
    {
        float slam = Vector3.Dot(col.contacts[0].normal, col.relativeVelocity);
        // A crash sound needs a slam above 3, a second since the last one, and the car outside the
        // pit; a slam of 6 plays at volume 0.3.
        if (slam > 3&&Time.time > lastCrashTime + 1&&!pit)
        {
            lastCrashTime = Time.time;
            GameObject crashSound = Instantiate(crash);
            crashSound.GetComponent<AudioSource>().volume = (slam / 20);
            crashSound.GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// Undoes the pit-stop pause: clears paused, notifies the Manager and lowers the pause flag on
    /// each button animator.
    /// </summary>
    public void endPause()
    {
        paused = false;
        manager.endPause();
        foreach (GameObject button in manager.MainButtonsUI)
        {
            button.GetComponent<Animator>().SetBool("pause", false);
        }
    }
   
}
