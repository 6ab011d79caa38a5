/*
 * Enumerates three states, Recording, Paused and PreProcessing, which take the values 0, 1 and 2
 * in that order.
 */
using UnityEngine;

namespace Moments
{
    public enum RecorderState
    {
        Recording,
        Paused,
        PreProcessing, 
    }
}
