/*
 * Turns the gyroscope on while enabled and each frame sets the local rotation from its attitude, z
 * and w negated.
 */
using UnityEngine;

public class VRCamera : MonoBehaviour {
    void OnEnable()
    {
        Input.gyro.enabled = true;
    }

    void OnDisable()
    {
        Input.gyro.enabled = false;
    }

    void Update()
    {
        Quaternion attitude = Input.gyro.attitude;
        transform.localRotation = new Quaternion(attitude.x, attitude.y, -attitude.z, -attitude.w);
    }
}
