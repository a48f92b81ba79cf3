/*
 * Links an object to the WallData surface rules that the movement casts read.
 */
using UnityEngine;

public class Wall : MonoBehaviour
{
    public WallData data;
}
