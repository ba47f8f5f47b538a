using System.Collections.Generic;
using GarviTec.Core.Factory;
using UnityEngine;

namespace GarviTec.Core.Pool
{
    /// <summary>
    /// Keeps returned members for reuse and creates a new one through Factory only when none is
    /// free.
    /// </summary>
    public abstract class PoolSO<T> : ScriptableObject
    {
        protected readonly Stack<T> Available = new Stack<T>();

        public abstract IFactory<T> Factory { get; }

        protected virtual T Create()
        {
            return Factory.Create();
        }

        public virtual T Request()
        {
            return Available.Count > 0 ? Available.Pop() : Create();
        }

        public virtual void Return(T member)
        {
            Available.Push(member);
        }

        /// <summary>
        /// The free members are forgotten when the asset is unloaded.
        /// </summary>
        public virtual void OnDisable()
        {
            Available.Clear();
        }
    }
}
