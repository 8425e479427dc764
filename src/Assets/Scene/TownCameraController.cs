/*
 * Pans the town camera on the horizontal plane with the arrow keys or WASD.
 */
using UnityEngine;

public class TownCameraController : MonoBehaviour
{
    public float ScrollSpeed = 4.0f;
    
    void Start()
    {
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
            ActMove(Vector3.forward);
        if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
            ActMove(-Vector3.forward);
        if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
            ActMove(Vector3.right);
        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
            ActMove(-Vector3.right);
    }

    private void ActMove(Vector3 dir)
    {
        // Scaled by frame time, so movement is ScrollSpeed units per second at any frame rate;
        // opposite keys held together cancel out.
        transform.position += dir * Time.deltaTime * ScrollSpeed;
    }
}
