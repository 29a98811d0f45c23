using UnityEngine;
using UnityEngine.EventSystems;

// Highlights its table row while the pointer is over it.
public class TableRowOver : MonoBehaviour
, IPointerEnterHandler
, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Scales the row 2% larger in x and y. Exit sets the scale back to 1, not to a saved
        // value.
        gameObject.transform.localScale = new Vector3(1.02f, 1.02f, 1);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        gameObject.transform.localScale = new Vector3(1, 1, 1);
    }
}
