using UnityEngine;

/// <summary>
/// Script of the Ranking panel under Canvas; ShootUIMgr.Inst adds it.
/// </summary>
public class Shootrank : MonoBehaviour
{
}
