/*
 * Deactivates its own game object as soon as it starts.
 */
using UnityEngine;
using Mirror;

public class Disabler : MonoBehaviour
{
    void Start()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        
    }
}
