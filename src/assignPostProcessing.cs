/*
 * Component whose Awake is empty, so attaching it performs no work.
 */
using UnityEngine;

public class assignPostProcessing : MonoBehaviour
{
    void Awake()
    {
    }
}
