/*
 * Copies the screen area of this camera between two marker transforms into a Texture2D.
 * TakeSnapShot measures the region in pixels and sets a flag, and the next OnPostRender, after the
 * camera has drawn, reads those pixels and replaces the previous Snapshot.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Camera test clean.
/// </summary>
public class CameraTestClean : MonoBehaviour {

    bool snap;
    [HideInInspector]
    public Texture2D Snapshot;
    [SerializeField]
    RawImage RefImage;
    RenderTexture tempRT;
    int snapWidth;
    int snapHeight;

    [SerializeField]
    Transform leftTop;
    [SerializeField]
    Transform rightBottom;

    public void TakeSnapShot()
    {
        snap = true;

        // Width is the screen-x gap between the markers, e.g. leftTop at x 100 and rightBottom at
        // x 400 gives 300 pixels.
        snapWidth = (int)(GetComponent<Camera>().WorldToScreenPoint(rightBottom.position).x - GetComponent<Camera>().WorldToScreenPoint(leftTop.position).x);
        // Screen y grows upward, so the top marker's y minus the bottom marker's y gives a
        // positive height.
        snapHeight = (int)(GetComponent<Camera>().WorldToScreenPoint(leftTop.position).y - GetComponent<Camera>().WorldToScreenPoint(rightBottom.position).y);
    }

    void OnPostRender()
    {
        if (snap)
        {
            snap = false;

            Texture2D result = new Texture2D(snapWidth, snapHeight, TextureFormat.RGB24, false);
            // The read starts at the left marker's x and the bottom marker's y, the region's
            // lower-left corner in screen space.
            result.ReadPixels(new Rect(GetComponent<Camera>().WorldToScreenPoint(leftTop.position).x, GetComponent<Camera>().WorldToScreenPoint(rightBottom.position).y, snapWidth, snapHeight), 0, 0);
            result.Apply();

            // The old texture is destroyed before being replaced so its memory is released.
            if (Snapshot != null)
                Destroy(Snapshot);
            Snapshot = result;
        }
    }
}
