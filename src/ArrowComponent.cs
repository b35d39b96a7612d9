/*
 * One arrow of the operator direction picker. Hovering tints it orange and previews its Toward on
 * the operator, and leaving restores white and cancels that preview. Clicking asks the
 * SelectTowardComponent to place the operator. Start must have cached the Image and Init must have
 * run before any pointer event arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArrowComponent : MonoBehaviour
{
    public Toward Toward;
    private Image m_Image;
    private OperatorComponent m_OperatorComponent;
    private SelectTowardComponent m_SelectTowardComponent;

    void Start()
    {
        m_Image = GetComponent<Image>();
    }

    void Update()
    {

    }

    public void Init(GameObject operatorObj, SelectTowardComponent selectTowardComponent)
    {
        m_OperatorComponent = operatorObj.GetComponent<OperatorComponent>();
        m_SelectTowardComponent = selectTowardComponent;
    }

    public void OnPointerEnter()
    {
        m_Image.color = Global.COLOR_ARROW_ORANGE;
        m_OperatorComponent.SelectToward(Toward);
    }

    public void OnPointerExit()
    {
        m_Image.color = Color.white;
        m_OperatorComponent.CancelSelectToward(Toward);
    }

    public void OnPointerClick()
    {
        m_SelectTowardComponent.DropOperator();
    }
}
