using UnityEngine;

/// <summary>
/// Script of the PlayGame panel under Canvas; ShootUIMgr.Inst adds it.
/// </summary>
public class ShootPlayGame : MonoBehaviour
{
}
