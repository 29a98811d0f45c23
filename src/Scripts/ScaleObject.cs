/*
 * Gives press feedback by shrinking the object to 90 percent while pressed and resetting its scale
 * to exactly 1 on release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScaleObject : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{   
    public void OnPointerDown(PointerEventData eventData)
    {
        gameObject.transform.localScale = new Vector3(0.9f, 0.9f, 1);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        gameObject.transform.localScale = new Vector3(1, 1, 1);
    }
}
