using UnityEngine;
using UnityEngine.EventSystems;

public class CharacterRotator : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
{
    [SerializeField] private Transform _character;
    [SerializeField] private float _rotationSpeed;

    private bool _isRotating;
    private Vector3 _targetPoint;
    
    // Update is called once per frame
    void Update()
    {
        if (_isRotating)
        {
            Rotate();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _targetPoint = Input.mousePosition;
        _isRotating = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        _isRotating = false;
    }

    private void Rotate()
    {
        if (_character == false)
        {
            return;
        }
        
        Vector3 mousePos = Input.mousePosition;

        // Yaw follows horizontal pointer movement since the last frame, in degrees per pixel, so a
        // drag turns as far at any frame rate. Old minus new means a rightward drag gives a
        // negative angle.
        _character.Rotate(Vector3.up * (_rotationSpeed * (_targetPoint - mousePos).x));

        // Resetting makes the next frame use only new movement.
        _targetPoint = mousePos;
    }
}
