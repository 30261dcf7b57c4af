using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;

#endif

namespace Onward.AI.Cover
{
    public class CoverDirectionData : MonoBehaviour 
    {
    }
}
