/*
 * While the left mouse button is held, casts a ray from the camera at the cursor onto the
 * horizontal plane through the origin. The object is placed 0.5 units above the point where the
 * ray hits.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragZone : MonoBehaviour
{
    public Camera mainCamera;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            Vector2 fingerPos = Input.mousePosition;
            Ray ray = mainCamera.ScreenPointToRay(fingerPos);
            Plane plane = new Plane(Vector3.up, Vector3.zero);
            float dist;

            // If the ray is parallel to or points away from the plane, there is no hit and the
            // object stays where it is.
            if (plane.Raycast(ray, out dist))
            {
                this.transform.position = ray.GetPoint(dist) + new Vector3(0, 0.5f, 0);
            }
        }
    }
}
