using UnityEngine;

public class CameraDragScroll : MonoBehaviour
{
    private bool isDragging = false;
    private Vector3 cursorDownPos = Vector3.zero;

    public float minZoom = 0.5f;
    public float maxZoom = 10f;

    public float perspectiveZoomSpeed = 0.5f;        // The rate at which the camera moves along its view direction in perspective mode.
    public float orthoZoomSpeed = 0.5f;        // The rate of change of the orthographic size in orthographic mode.

    void Update()
    {
        if (Input.touchCount == 1)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            var plane_normal = new Vector3(0, 1, 0);
            var plane_d = new Vector3(0, 0, 0);
            Plane p = new Plane(plane_normal, plane_d);

            if (isDragging)
            {
                float enter;
                p.Raycast(ray, out enter);
                Vector3 cursorPos = ray.GetPoint(enter);
                Camera.main.transform.position += cursorDownPos - cursorPos;
            }
            else
            {
                float enter;
                p.Raycast(ray, out enter);
                cursorDownPos = ray.GetPoint(enter);
                isDragging = true;
            }
        }
        else
        {
            isDragging = false;
        }

        if (Input.touchCount == 2)
        {
            // Store both touches.
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            // Find the position in the previous frame of each touch.
            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            // Find the magnitude of the vector (the distance) between the touches in each frame.
            float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

            // Find the difference in the distances between each frame.
            float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

            if (GetComponent<Camera>().orthographic)
            {
                // ... change the orthographic size based on the change in distance between the touches.
                GetComponent<Camera>().orthographicSize += deltaMagnitudeDiff * orthoZoomSpeed;

                // Make sure the orthographic size never drops below 0.1.
                GetComponent<Camera>().orthographicSize = Mathf.Max(GetComponent<Camera>().orthographicSize, 0.1f);
            }
            else
            {
                // Otherwise move the camera along its view direction based on the change in distance between the touches.
                float newZoomAmount = deltaMagnitudeDiff * perspectiveZoomSpeed;
                Vector3 newPos = GetComponent<Camera>().transform.position + (-GetComponent<Camera>().transform.forward) * newZoomAmount;
                if ((newPos.y > minZoom && newZoomAmount < 0) || (newPos.y < maxZoom && newZoomAmount > 0))
                {
                    GetComponent<Camera>().transform.position = newPos;
                }
            }
        }
    }
}
