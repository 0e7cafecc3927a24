using UnityEngine;

/// <summary>
/// Script of the ShootStart panel under Canvas; ShootUIMgr.Inst adds it.
/// </summary>
public class ShootStart : MonoBehaviour
{
}
