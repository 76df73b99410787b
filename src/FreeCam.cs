using UnityEngine;

/// <summary>
/// 자유 카메라. CameraPivot이 Awake에서 끈다.
/// </summary>
public class FreeCam : MonoBehaviour
{
}
