/*
 * Steers a car along a looping list of waypoints by setting the left and right flags on its
 * AICarControl each frame; that component reads the flags in its physics step. nodes must hold at
 * least one entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AICar : MonoBehaviour
{
    private Transform nextNode;  
    private AICarControl carControl;
    public List<Transform> nodes;
    public int currentNode;
    private void Start()
    {
        carControl = gameObject.GetComponent<AICarControl>();

        nextNode = nodes[0];
      
    }

    public float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up)
    {
        Vector3 perp = Vector3.Cross(fwd, targetDir);
        float dir = Vector3.Dot(perp, up);

        // targetDir is not normalized, so dir grows with distance to the node; anything within
        // ±1.2 counts as straight ahead and gives 0.
        if (dir > 1.2f)
        {
            return 1.0f;

        }
        else if (dir < -1.2f)
        {
            return -1.0f;
        }
        else
        {
            return 0.0f;
        }
    }
    // Update is called once per frame
    void Update()
    {
        // Within 4 units the next node is taken, wrapping to the first after the last.
        if (Vector2.Distance(transform.position, nextNode.position) < 4)
        {
            currentNode++;
            if (currentNode == nodes.Count)
            {
                currentNode = 0;
            }
            nextNode = nodes[currentNode];
        }
        float dir = AngleDir(transform.forward, nextNode.position - transform.position, transform.up);
        if (dir > 0)
        {
            carControl.leftBtn = false;
            carControl.rightBtn = true;
        }
        else if (dir != 0)
        {
            carControl.leftBtn = true;
            carControl.rightBtn = false;
        }
        else
        {

            carControl.rightBtn = false;
            carControl.leftBtn = false;
        }

    }
}
