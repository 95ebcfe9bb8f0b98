/*
 * Keeps its game object, and anything attached to it, alive across scene loads.
 */
using UnityEngine;


public class BGMManager : MonoBehaviour
{

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
