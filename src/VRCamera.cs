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
        Quaternion a = Input.gyro.attitude;
        transform.localRotation = new Quaternion(a.x, a.y, -a.z, -a.w);
    }
}
