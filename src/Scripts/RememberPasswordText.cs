/*
 * Colours the assigned text yellow while the pointer is over this object and back to white when it
 * leaves.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;


public class RememberPasswordText : MonoBehaviour
, IPointerEnterHandler
, IPointerExitHandler
{
    public TextMeshProUGUI rememberPasswordText;

    public void OnPointerEnter(PointerEventData eventData)
    {
        rememberPasswordText.color = Color.yellow;
    }
 
    public void OnPointerExit(PointerEventData eventData)
    {
        rememberPasswordText.color = Color.white;
    }
}
