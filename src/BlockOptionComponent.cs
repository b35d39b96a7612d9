/*
 * Popup with Active and Cancel buttons for an interactable block. Init paints the given
 * attack-area blocks orange. Either click clears GameUIManager.IsBlockOptionOn, repaints the area
 * with the empty colour and destroys the popup; Active also calls the block's Active first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BlockOptionComponent : MonoBehaviour
{
    public Image ActiveImage;
    public Image CancelImage;
    private GameUIManager m_GameUIManager;
    private IInteractableBlock m_IInteractableBlock;
    private Map m_Map;
    private HashSet<string> m_AttackArea;

    void Start()
    {

    }

    void Update()
    {

    }

    public void Init(GameManager gameManager, IInteractableBlock interactableBlock, HashSet<string> attackArea)
    {
        m_IInteractableBlock = interactableBlock;
        m_GameUIManager = gameManager.GameUIManager;
        m_Map = gameManager.MapManager.Map;
        // The set is kept by reference and reused when either button closes the popup, so its
        // contents at that moment decide which blocks are repainted.
        m_AttackArea = attackArea;
        m_Map.SetBlocksColor(m_AttackArea, Global.COLOR_BLOCK_ORANGE);
    }

    public void OnPointerEnterActive()
    {
        ActiveImage.color = Color.red;
    }
    public void OnPointerExitActive()
    {
        ActiveImage.color = Color.black;
    }
    public void OnPointerClickActive()
    {
        m_GameUIManager.IsBlockOptionOn = false;
        // Active runs before the area is repainted and the popup is destroyed.
        m_IInteractableBlock.Active();
        m_Map.SetBlocksColor(m_AttackArea, Global.COLOR_BLOCK_EMPTY);
        Destroy(gameObject);
    }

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
        m_GameUIManager.IsBlockOptionOn = false;
        m_Map.SetBlocksColor(m_AttackArea, Global.COLOR_BLOCK_EMPTY);
        Destroy(gameObject);
    }
}
