/*
 * Each physics step moves the camera a tightness fraction toward the player's x and y, holding z
 * at -100.
 */
using UnityEngine;

public class CamFollow : MonoBehaviour
{
    public float tightness;
    public GameObject player;
    public float XBounds;
    void FixedUpdate()
    {
        Vector3 playerPosition = player.transform.position;
        transform.position = Vector3.Lerp(transform.position, new Vector3(playerPosition.x, playerPosition.y, -100), tightness);
    }
}
