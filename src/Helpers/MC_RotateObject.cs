/*
 * Lets the user orbit, pan and zoom a viewer camera with the mouse, and drag rigidbodies of a
 * displayed unit. A pointer press picks one mode from the held button. Update then applies that
 * mode each frame, measured against the mouse position stored the frame before, and a pointer
 * release clears every mode. The camera transform Cam needs two parents: its parent takes the
 * pitch and the grandparent takes the yaw. While a body is held, Update returns early, so no zoom,
 * rotation or pan happens.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GarneNo.Helpers
{
    public class MC_RotateObject : MonoBehaviour , IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {

        public Transform Cam;
        public Camera CameraObject;
        public Rigidbody ActiveRB;
        private float _rotateSensitivity;
        private float _zoomSensitivity;
        private float _panSensitivity;
        private bool _isRotating;
        private bool _isPanning;
        /// <summary>
        /// Set by pointer enter and exit; the scroll wheel zooms only while the pointer is over
        /// this element.
        /// </summary>
        private bool _IsOverArea;

        private bool IsDragging = false;
        private Vector3 _mouseReference;
        private Vector3 _mouseOffset;
        private Vector3 _CamPos;
        private Vector3 _rotation;

        private void Start()
        {
            // Degrees per pixel for rotation, local z units per wheel step for zoom, and local
            // units per pixel for panning.
            _rotateSensitivity = .4f;
            _zoomSensitivity = 4f;
            _panSensitivity = 0.0025f;
            _rotation = Vector3.zero;
            _IsOverArea = false;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.R)) MCModelViewer._instance.RefreshDisplay();

            if (IsDragging)
            {
                Ray ray = CameraObject.ViewportPointToRay(CameraObject.ScreenToViewportPoint(Input.mousePosition));
                // Places the body on the mouse ray at its current distance from the camera, so
                // dragging moves it over a sphere around the camera rather than across a plane.
                Vector3 rayPoint = ray.GetPoint(Vector3.Distance(ray.origin, ActiveRB.position));
                ActiveRB.position = rayPoint;
                return;
            }

            float zoom = Input.GetAxis("Mouse ScrollWheel");
            if (zoom != 0 && _IsOverArea)
            {
                _CamPos = Cam.localPosition;
                // The wheel delta is added to local z: a delta of 0.1 moves the camera 0.4 along
                // its parent's z.
                _CamPos.z += zoom * _zoomSensitivity;
                Cam.localPosition = _CamPos;
            }

            if (_isRotating)
            {
                _mouseOffset = (Input.mousePosition - _mouseReference);

                // Uses only the movement since the last frame. Moving the mouse 10 pixels right
                // yaws the grandparent 4 degrees; moving it 10 pixels up pitches the parent by -4.
                _rotation.x = -_mouseOffset.y * _rotateSensitivity;
                _rotation.y = _mouseOffset.x * _rotateSensitivity;

                Vector3 Yrot = new Vector3(0, _rotation.y, 0);
                Vector3 Xrot = new Vector3(_rotation.x, 0, 0);

                Cam.parent.Rotate(Xrot);
                Cam.parent.parent.Rotate(Yrot);
            

            // update mouse reference
            _mouseReference = Input.mousePosition;
            }

            if (_isPanning)
            {
                _mouseOffset = (Input.mousePosition - _mouseReference);
                _CamPos = Cam.localPosition;
                // Subtracting makes the view follow the mouse: 100 pixels to the right moves the
                // camera 0.25 to the left. Z is restored next, so panning never zooms.
                _CamPos -= _mouseOffset * _panSensitivity;

                _CamPos.z = Cam.localPosition.z;

                Cam.localPosition = _CamPos;

                // update mouse reference
                _mouseReference = Input.mousePosition;
            }

        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!IsDragging)
            {
                if (Input.GetMouseButton(0))
                {
                    if(MCModelViewer._instance.displayItemType == MCModelViewer.DisplayItemType.UNIT)
                    {
                        // If no camera is assigned, it is looked up from Cam on first use.
                        if(CameraObject == null) { CameraObject = Cam.GetComponent<Camera>(); }

                        RaycastHit hit = new RaycastHit();
                        Ray ray = CameraObject.ViewportPointToRay(CameraObject.ScreenToViewportPoint(Input.mousePosition));

                        // The bool result is not read. When nothing is hit within 80 units, the
                        // default hit has no rigidbody, so the click falls through to rotating.
                        Physics.Raycast(ray, out hit, 80);

                        if (hit.rigidbody != null)
                        {
                            ActiveRB = hit.rigidbody;
                            // A body named Torso is freed of all constraints while held; on
                            // release it is frozen in X and Z again.
                            if (ActiveRB.name == "Torso") ActiveRB.constraints = RigidbodyConstraints.None;
                            IsDragging = true;
                            return;
                        }
                    }
                    _isRotating = true;
                }
                else if (Input.GetMouseButton(1))
                {
                    _isPanning = true;
                }

                // A middle or other button sets no mode but still resets the reference; the drag
                // path has already returned before this line.
                _mouseReference = Input.mousePosition;
            }                        
        }
        public void OnPointerUp(PointerEventData eventData)
        {
            if (IsDragging)
            {
                if (ActiveRB.name == "Torso") ActiveRB.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
                IsDragging = false;
            }

            // Any button release ends every mode.
            _isRotating = false;
            _isPanning = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _IsOverArea = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _IsOverArea = false;
        }
    }

}
