/*
 * Each press of the K key saves a PNG screenshot, numbered from 1 in each session, into a folder
 * named after the product that Start creates if it is missing.
 */
using UnityEngine;
using System.IO;

public class ScreenCapture : MonoBehaviour
{
    private int counter = 0;
    private string path = "E:/Screens/";

	public ScreenCapture()
	{
		
	}
	
    public void Start()
    {
        path += Application.productName;
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }
	
    void Update()
    {
        if (Input.GetKeyDown("k"))
        {

            counter++;
            Application.CaptureScreenshot(path + "/Screen_" + counter + ".png");
        }
    }
}
