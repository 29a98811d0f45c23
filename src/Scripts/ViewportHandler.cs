/*
 * Every frame, including in edit mode, resizes the orthographic camera so its visible width always
 * spans targetWidth pixels at pixelsToUnits.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class ViewportHandler : MonoBehaviour
{
    public int targetWidth = 640;
    public float pixelsToUnits = 100f;

    private void Update()
    {
        var cam = GetComponent<Camera>();

        // Screen height scaled to the target width: a 1920x1080 screen with a target of 640 gives
        // 360.
        int height = Mathf.RoundToInt((targetWidth / (float)Screen.width) * Screen.height);

        // orthographicSize is half the visible height in units: 360 / 100 / 2 = 1.8.
        cam.orthographicSize = height / pixelsToUnits / 2;
    }
}
