// Stands in for the Unity engine's UI namespace, which ShootUIMgr names.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
    }
}
