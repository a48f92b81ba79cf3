/*
 * Asset of per-surface rules covering standing, wall running, stickiness, jump refill and the
 * steepest standable slope angle.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Wall", menuName = "ScriptableObjects/Wall", order = 1)]
public class WallData : ScriptableObject
{
    public bool CanStand;
    public bool CanRun;
    public bool Sticky;
    public bool CanHold;
    public bool ResetsJump;
    public float SlidingAngle;
}
