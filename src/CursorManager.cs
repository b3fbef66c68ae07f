/*
 * Hides the system cursor and each frame moves a UI image to the mouse's world position from
 * _camera, keeping the image's own z depth.
 */
using UnityEngine;
using UnityEngine.UI;

public class CursorManager : MonoBehaviour
{
    [SerializeField] private Camera _camera;
    [SerializeField] private Image _cursor;

    private void Awake()
    {
        Cursor.visible = false;
    }

    private void Update()
    {
        var mousePos = _camera.ScreenToWorldPoint(Input.mousePosition);
        mousePos.z = _cursor.transform.position.z;
        
        _cursor.transform.position = mousePos;
    }
}
