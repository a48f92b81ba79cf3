/*
 * Plays a death effect on an HDRP post-processing volume, then respawns the player. DeathEffect
 * starts the UpdateEffects coroutine with PlayerController.Respawn as its callback. The coroutine
 * ramps film grain, lens distortion and vignette over about one second of game time, then
 * ResetEffects restores neutral values before the callback runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

public class AnimationController : MonoBehaviour
{
    public PlayerController playerController;
    public Volume PostProcessingVolume;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void DeathEffect()
    {
        System.Action respawn = playerController.Respawn;
        StartCoroutine(UpdateEffects(respawn));
    }

    private void ResetEffects()
    {
        FilmGrain filmGrainSettings;
        // TryGet fills each override only if the profile contains it, and the SetValue calls below
        // need all three to be present.
        PostProcessingVolume.profile.TryGet(out filmGrainSettings);
        LensDistortion lensDistortionSettings;
        PostProcessingVolume.profile.TryGet(out lensDistortionSettings);
        Vignette vignetteSettings;
        PostProcessingVolume.profile.TryGet(out vignetteSettings);

        filmGrainSettings.intensity.SetValue(new MinFloatParameter(0, 0, true));
        lensDistortionSettings.intensity.SetValue(new MinFloatParameter(0, 0, true));
        lensDistortionSettings.scale.SetValue(new MinFloatParameter(1, 1, true));
        vignetteSettings.intensity.SetValue(new MinFloatParameter(0, 0, true));
    }

    private IEnumerator UpdateEffects(System.Action respawn)
    {
        FilmGrain filmGrainSettings;
        PostProcessingVolume.profile.TryGet(out filmGrainSettings);
        LensDistortion lensDistortionSettings;
        PostProcessingVolume.profile.TryGet(out lensDistortionSettings);
        Vignette vignetteSettings;
        PostProcessingVolume.profile.TryGet(out vignetteSettings);
        float t = 0.0f;

        while (t < 1.0f)
        {
            filmGrainSettings.intensity.SetValue(new MinFloatParameter(t * 2, t * 2, true));
            // Strength stays 1 until t = 0.5, then falls as a square: t = 0.75 gives 0.25 and t
            // near 1 gives 0. Distortion therefore goes from 0 to -1 and scale from 1 to 0.
            float Strength = Mathf.Pow(Mathf.Min(2 - 2 * t, 1), 2);
            lensDistortionSettings.intensity.SetValue(new MinFloatParameter(Strength - 1, Strength - 1, true));
            lensDistortionSettings.scale.SetValue(new MinFloatParameter(Strength, Strength, true));
            // The vignette value is below zero until t = 0.75, then climbs to 1 at t = 1.
            vignetteSettings.intensity.SetValue(new MinFloatParameter(4 * (t - 0.75f), 4 * (t - 0.75f), true));
            t += Time.deltaTime;
            yield return null;
        }

        if (t >= 1.0f)
        {
            ResetEffects();
            respawn();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }


}
