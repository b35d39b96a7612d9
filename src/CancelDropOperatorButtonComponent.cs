/*
 * Button that turns red under the pointer and white on leaving, and on click calls
 * SelectTowardComponent.cancelDrop; the public field must be set before a click.
 */
using UnityEngine;
using UnityEngine.UI;

public class CancelDropOperatorButtonComponent : MonoBehaviour
{
    public SelectTowardComponent SelectTowardComponent;
    private Image m_Image;

    void Start()
    {
        m_Image = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPointerEnter()
    {
        m_Image.color = Color.red;
    }

    public void OnPointerExit()
    {
        m_Image.color = Color.white;
    }

    public void OnPointerClick()
    {
        SelectTowardComponent.cancelDrop();
    }
}
