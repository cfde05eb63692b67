/*
 * Keeps the GameObject it sits on alive across scene loads, from Start onward.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
    private void Start()
    {
        DontDestroyOnLoad(gameObject);
    }
}
