/*
 * Moves a platform's rigidbody through a looping list of stops, pausing at each one. FixedUpdate
 * eases toward the current stop with SmoothDamp, using targetTime as the smooth time and
 * travelSpeed as the top speed. On arrival it starts a stopTime pause and advances the index,
 * wrapping back to the first stop.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct Stop
{
    public Transform transform;
    public float travelSpeed;
    public float targetTime;
    public float stopTime;
}

public class MovingPlatform : MonoBehaviour
{
    public GameObject platform;
    public List<Stop> stops;
    public int currentStopIndex = 0;
    public float stopTimer = 0;
    private Rigidbody rb;
    public Vector3 velocity;
    private Vector3 lastRBVelocity = Vector3.zero;

    // Start is called before the first frame update
    void Start()
    {
        rb = platform.GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        // There must be at least one stop, because an empty list throws here.
        Stop currentStop = stops[currentStopIndex];
        if (stopTimer <= 0)
        {
            rb.MovePosition(Vector3.SmoothDamp(rb.position, currentStop.transform.position, ref velocity, currentStop.targetTime, currentStop.travelSpeed, Time.deltaTime));
            if (rb.position == currentStop.transform.position)
            {
                stopTimer = currentStop.stopTime;
                currentStopIndex = (currentStopIndex + 1) % stops.Count;
            }
            lastRBVelocity = rb.velocity;
        }
        else
            stopTimer -= Time.deltaTime;
    }
}
