/*
 * Tracks whether the player is inside at least one trigger on layer 12 and starts the death effect
 * once it has left them all. The trigger callbacks maintain overlappingColliders, and
 * AnimationController calls Respawn when the effect ends.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public AnimationController animationController;
    public bool alive = true;
    public Vector3 SpawnPoint;
    public List<Collider> overlappingColliders;
    private Rigidbody playerRB;
    // Start is called before the first frame update
    void Start()
    {
        playerRB = transform.GetComponent<Rigidbody>(); 
    }

    void FixedUpdate()
    {
        
    }

    void CheckPlayableArea()
    {
        // This runs on every trigger exit, so leaving any trigger while outside all zones starts
        // the death effect.
        if(overlappingColliders.Count == 0)
        {
            animationController.DeathEffect();
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        const int PLAYABLE_AREA_LAYER = 12;
        if(collider.gameObject.layer == PLAYABLE_AREA_LAYER)
        {
            overlappingColliders.Add(collider);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        const int PLAYABLE_AREA_LAYER = 12;
        if (collider.gameObject.layer == PLAYABLE_AREA_LAYER && overlappingColliders.Contains(collider))
        {
            overlappingColliders.Remove(collider);
        }
        CheckPlayableArea();
    }

    public void Respawn()
    {
        // Velocity is cleared so the player arrives at SpawnPoint at rest.
        playerRB.velocity = Vector3.zero;
        playerRB.position = SpawnPoint;
        alive = true;
    }
}
