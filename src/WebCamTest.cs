/*
 * Shows a live feed from a device camera on a RawImage, preferring a front-facing camera and
 * falling back to a rear one, and stops the feed when the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Web cam test.
/// </summary>
public class WebCamTest : MonoBehaviour {

    [SerializeField]
    RawImage RenderTest;
    WebCamTexture webCamTexture;
    string frontCameraName;
    string rearCameraName;
    string deviceName;


    void Start(){
        // Scanning from the last device down means that when several cameras face the same way,
        // the lowest-indexed one is kept.
        for (int i = WebCamTexture.devices.Length-1; i >= 0; i--){
            if (WebCamTexture.devices[i].isFrontFacing){
                frontCameraName = WebCamTexture.devices[i].name;
            }
            else{
                rearCameraName = WebCamTexture.devices[i].name;
            }
        }
        deviceName = !string.IsNullOrEmpty(frontCameraName) ? frontCameraName : rearCameraName;
        if(!string.IsNullOrEmpty(deviceName))
            webCamTexture = new WebCamTexture(deviceName, 800, 800, 60);
        else {
            Debug.LogWarning("No camera found!");
            // Returning here leaves webCamTexture null, so OnDestroy skips Stop.
            return;
        }
        RenderTest.texture = webCamTexture;
        RenderTest.material.mainTexture = webCamTexture;
        webCamTexture.Play();
    }

    void OnDestroy(){
        if (webCamTexture != null)
            webCamTexture.Stop();
    }
}
