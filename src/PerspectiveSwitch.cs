/*
 * Moves the main camera between a top-down view and an angled middle view. swithFlag flips which
 * view is active. FixedUpdate eases the position with SmoothDamp and the rotation with Slerp
 * toward that view on each physics step.
 */
using UnityEngine;

public class PerspectiveSwitch : MonoBehaviour
{
    public Camera mainCamera;   //主摄像机

    public float smoothTime = 0.3f;    //下降/抬升时间
    public float smooth = 5f;   //转动的平滑度
    public float midViewCamSize = 4.5f;
    public float upViewCamSize = 5.5f;

    private Transform cameraTrans;

    public Vector3 upViewPos = new Vector3(0.0f, 10.0f, 0.0f);  //上视角位置
    private Quaternion upViewRot = Quaternion.Euler(90, 0, 0);

    public Vector3 midViewPos = new Vector3(0.0f, 10.0f, -10.0f);  //中视角位置
    private Quaternion midViewRot = Quaternion.Euler(65, 0, 0);

    /// <summary>
    /// Carried between SmoothDamp calls and shared by both views, so after a switch the camera
    /// starts from its current motion.
    /// </summary>
    private Vector3 velocity = Vector3.zero;    //速度

    private bool upFlag;  //状态 上视角

    private bool midFlag = true;    //状态 中视角

    private float delta = 0.2f;     //误差


    private bool isArriveTargetPos(Vector3 currPos, Vector3 targetPos)
    {
        // Per-axis tolerance: within 0.2 on x, y and z, the position counts as arrived and
        // SmoothDamp is no longer applied.
        if (Mathf.Abs(currPos[0] - targetPos[0]) <= delta &&
            Mathf.Abs(currPos[1] - targetPos[1]) <= delta &&
            Mathf.Abs(currPos[2] - targetPos[2]) <= delta)
        {
            return true;
        }
        return false;
    }

    void Start()
    {
        cameraTrans = mainCamera.transform;
    }
    void FixedUpdate()
    {
        if (upFlag)
        {
            if (!isArriveTargetPos(cameraTrans.position, upViewPos))
            {
                cameraTrans.position = Vector3.SmoothDamp(cameraTrans.position, upViewPos, ref velocity, smoothTime);
            }
            // Rotation keeps easing even after arrival; inside FixedUpdate, Time.deltaTime is the
            // fixed step, so the blend factor is the fixed step times smooth.
            cameraTrans.rotation = Quaternion.Slerp(cameraTrans.rotation, upViewRot, Time.deltaTime * smooth);
        }
        else if (midFlag)
        {
            if (!isArriveTargetPos(cameraTrans.position, midViewPos))
            {
                cameraTrans.position = Vector3.SmoothDamp(cameraTrans.position, midViewPos, ref velocity, smoothTime);
            }
            cameraTrans.rotation = Quaternion.Slerp(cameraTrans.rotation, midViewRot, Time.deltaTime * smooth);
        }
    }

    /// <summary>
    /// 进行视角转换
    /// </summary>
    public void swithFlag()
    {
        // Starting from mid true and up false, toggling both keeps exactly one view active.
        upFlag = !upFlag;
        midFlag = !midFlag;
    }
}
