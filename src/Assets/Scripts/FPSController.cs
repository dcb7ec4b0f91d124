/*
 * Smooths the frame rate every frame, optionally shows it in fpsText (which must then be
 * assigned), and fires OnSlowFPS when the smoothed rate drops below slowFPS.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSController : MonoBehaviour
{

    public Text fpsText;


    public string prefix = "FPS: ";
    public float fps = 60f;
    private float previewFps;
    public float slowFPS = 25f;
    public bool updateText = true;
    public UnityEngine.Events.UnityEvent OnSlowFPS;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        updateFPS();
    }
    public void updateFPS()
    {
        fps = Mathf.Lerp(fps, (1f / Time.deltaTime), 0.05f);

        if (updateText)
        {
            fpsText.text = prefix + fps.ToString("F0");
        }
        // Fires once, on the frame the rate crosses from above slowFPS to below it; previewFps
        // starts at zero, so the first frame never fires.
        if (fps < slowFPS && previewFps > slowFPS)
        {
            if (OnSlowFPS != null)
            {
                OnSlowFPS.Invoke();
            }
        }
        previewFps = fps;
    }
}
