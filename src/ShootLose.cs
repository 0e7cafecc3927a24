using UnityEngine;

/// <summary>
/// Script of the Lose panel under Canvas; ShootUIMgr.Inst adds it.
/// </summary>
public class ShootLose : MonoBehaviour
{
}
