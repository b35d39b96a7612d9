/*
 * Pop-up for a deployed operator that offers retreat or cancel, with hover colours on each button.
 * Init stores the managers and the operator. Retreat hands the operator to OperatorOut, cancel
 * only clears the option flag, and both destroy the pop-up.
 */
using UnityEngine;
using UnityEngine.UI;

public class OperatorOptionComponent : MonoBehaviour
{
    public Image EscapeImage;
    public Image CancelImage;
    private GameUIManager m_GameUIManager;
    private OperatorManager m_OperatorManager;
    private OperatorComponent m_OperatorComponent;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
    public void Init(GameUIManager gameUIManager, OperatorManager operatorManager, OperatorComponent operatorComponent)
    {
        m_GameUIManager = gameUIManager;
        m_OperatorManager = operatorManager;
        m_OperatorComponent = operatorComponent;
    }
    //废弃干员
    public void OnPointerEnterEscape()
    {
        EscapeImage.color = Color.red;
    }
    public void OnPointerExitEscape()
    {
        EscapeImage.color = Color.black;
    }
    public void OnPointerClickEscape()
    {
        // Removes the operator first, then closes this pop-up.
        m_OperatorManager.OperatorOut(m_OperatorComponent);
        Destroy(this.gameObject);

    }
    //取消干员
    public void OnPointerEnterCancel()
    {
        CancelImage.color = Color.red;
    }
    public void OnPointerExitCancel()
    {
        CancelImage.color = Color.white;
    }
    public void OnPointerClickCancel()
    {
        // Clears the flag so the UI manager knows no option pop-up is open.
        m_GameUIManager.IsOperatorOptionOn = false;
        Destroy(this.gameObject);
    }
}
