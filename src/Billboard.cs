/*
 * Each frame turns the object toward the main camera, with world down as up.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
  
    void Update()
    {
        transform.LookAt(Camera.main.transform.position, -Vector3.up);
    }
}
