/*
 * Declares an empty MonoBehaviour that has no fields or methods of its own.
 */
using UnityEngine;

namespace GarviTec.Core.SceneManagement
{
    public class EditorColdStartup : MonoBehaviour
    {
    }

}
