/*
 * Marks a respawn point that switches from its inactive to its active colour when an object named
 * Player enters its trigger, and moves that player's SpawnPoint onto it. Start gives both
 * renderers their own material copies and sets the particle effect's Color property, which
 * Activate later changes.
 */
using UnityEngine;
using UnityEngine.VFX;

public class Checkpoint : MonoBehaviour
{
    [ColorUsage(false, true)]
    public Color Active;
    [ColorUsage(false, true)]
    public Color Inactive;
    public Material platformMaterial;
    public Material glowMaterial;
    public GameObject Platform;
    public GameObject ParticlesVFX;
    public GameObject GlowObject;
    private VisualEffect ParticleVisualEffect;

    // Start is called before the first frame update
    void Start()
    {
        // Copying the material keeps colour changes on this checkpoint from affecting the shared
        // material asset.
        Platform.GetComponent<MeshRenderer>().material = new Material(platformMaterial);
        Platform.GetComponent<MeshRenderer>().material.color = Inactive;
        GlowObject.GetComponent<MeshRenderer>().material = new Material(glowMaterial);
        GlowObject.GetComponent<MeshRenderer>().material.color = Inactive;
        ParticleVisualEffect = ParticlesVFX.GetComponent<VisualEffect>();
        ParticleVisualEffect.SetVector4("Color", new Vector4(1, 0, 0, 1));
    }


    private void Activate()
    {
        Platform.GetComponent<MeshRenderer>().material.color = Active;
        GlowObject.GetComponent<MeshRenderer>().material.color = Active;
        ParticleVisualEffect.SetVector4("Color", new Vector4(0, 1, 0, 1));
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "Player")
        {
            Activate();
            // The spawn point sits 1.2 units above the checkpoint's origin.
            other.GetComponent<PlayerController>().SpawnPoint = transform.position + 1.2f * Vector3.up;
        }
    }
}
