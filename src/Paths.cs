/*
 * Declares a MonoBehaviour whose Start and Update methods are empty.
 */
using UnityEngine;

public class Paths : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
