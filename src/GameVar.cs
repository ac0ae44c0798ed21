/*
 * Holds one global static float, the block move time, shared program-wide.
 */
using UnityEngine;

public class GameVar
{
    public static float blockMoveTime = 0.2f;
}
