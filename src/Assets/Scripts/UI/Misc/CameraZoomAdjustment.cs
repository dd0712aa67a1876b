using UnityEngine;

public class CameraZoomAdjustment : MonoBehaviour
{
    Camera cam;
    // Start is called before the first frame update
    void Start()
    {
        cam = GetComponent<Camera>();
    }

    // Update is called once per frame
    void Update()
    {
        float aspect = (float)Screen.width / (float)Screen.height;
        // Screens narrower than 1.8 widen the view, so at 1.6 the field of view is 62 + 7.2 =
        // 69.2.
        if(aspect < 1.8f) {
            cam.fieldOfView = 62 + 36 * (1.8f - aspect);
        }
        else {
            cam.fieldOfView = 62;
        }
    }
}
