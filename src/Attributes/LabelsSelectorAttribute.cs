using UnityEngine;

namespace GarviTec.Core.Attributes
{
    /// <summary>
    /// Marks a string array as a list of Addressables labels.
    /// </summary>
    public class LabelsSelectorAttribute : PropertyAttribute
    {
    }
}
