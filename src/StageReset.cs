/*
 * Holds only a public isRun flag for other components to read or set.
 */
using UnityEngine;

public class StageReset : MonoBehaviour
{
    public bool isRun;
}
