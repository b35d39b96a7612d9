/*
 * Scene-side behaviour of one Block. Init links it to the Block and to the map and UI managers,
 * and the map drives its plane colour and availability. Pointer events show hover colours on
 * available blocks, and a drop starts direction selection there.
 */
using UnityEngine;

/********************************
******! BlockのComponent !*******
********************************/
public class BlockComponent : MonoBehaviour
{
    public MeshRenderer PlaneMeshRenderer;
    public Block Block { get; set; }
    protected Map m_Map;
    protected GameUIManager m_GameUIManager;

    protected virtual void Start()
    {
    }

    void Update()
    {

    }

    public void Init(GameManager gameManager, Block block)
    {
        m_GameUIManager = gameManager.GameUIManager;
        m_Map = gameManager.MapManager.Map;
        Block = block;
    }

    // 色をセット && 設置可能フラグ
    public void SetPlaneColor(Color color, bool availableFlag)
    {
        // Blocks that already hold an operator keep both their colour and their availability flag.
        if (!Block.HaveOperator)
        {
            PlaneMeshRenderer.material.color = color;
            Block.IsAvailable = availableFlag;
        }
    }

    // 色をセット
    public void SetPlaneColor(Color color)
    {
        PlaneMeshRenderer.material.color = color;
    }

    /****************************************
    ************ マウスイベント系 ************
    ****************************************/
    // ブロックにCursorが上がったら赤にする
    public void OnPointerEnter()
    {
        if (Block.IsAvailable)
        {
            PlaneMeshRenderer.material.color = Global.COLOR_BLOCK_RED;
        }
    }

    // ブロックからCursorが離れたら緑にする
    public void OnPointerExit()
    {
        if (Block.IsAvailable)
        {
            PlaneMeshRenderer.material.color = Global.COLOR_BLOCK_GREEN;
        }
    }

    // ブロックにOperatorをドロップしたら
    public void OnDrop()
    {
        // Both the UI permission and the block's availability are needed. Then direction arrows
        // open for this block's Index and the drag UI is turned off.
        if (m_GameUIManager.CanDropOperator && Block.IsAvailable)
        {
            // 向きを変更するArrowを出現させる
            m_GameUIManager.StartSelectOperatorToward(Block.Index);
            m_GameUIManager.TurnDroppedOperatorUiOff(true);
        }
    }
}
