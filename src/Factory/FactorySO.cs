using UnityEngine;
namespace GarviTec.Core.Factory
{
    /// <summary>
    /// Generic ScriptableObject-based factory for creating instances of type T.
    /// </summary>
    /// <typeparam name="T">Type of the object to be created by the factory.</typeparam>
    public abstract class FactorySO<T> : ScriptableObject, IFactory<T>
    {
        /// <summary>
        /// Creates and returns a new instance of type T.
        /// </summary>
        /// <returns>An instance of type T.</returns>
        public abstract T Create();
    }
}
