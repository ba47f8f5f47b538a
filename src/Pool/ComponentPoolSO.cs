/*
 * Pools Unity components, hiding idle members' GameObjects under a root transform that is created
 * on first use and activating them when handed out. Create and Return both reparent a member under
 * the root and deactivate it, while Request only reactivates it. SetParent moves the root under a
 * given transform. OnDisable destroys the root together with whatever still sits under it.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace GarviTec.Core.Pool
{
    public abstract class ComponentPoolSO<T> : PoolSO<T> where T : Component
    {
        public void SetParent(Transform t)
        {
            _parent = t;
            PoolRoot.SetParent(_parent);
        }
        /// <summary>
        /// Created lazily and named after the pool asset; with no parent set it sits at the scene
        /// root.
        /// </summary>
        Transform PoolRoot
        {
            get
            {
                if (_poolRoot == null)
                {
                    _poolRoot = new GameObject(name).transform;
                    _poolRoot.SetParent(_parent);
                }
                return _poolRoot;
            }
        }
        Transform _poolRoot;
        Transform _parent;

        public override T Request()
        {
            T member = base.Request();
            // The member is not reparented here, so it stays under the pool root until the caller
            // moves it.
            member.gameObject.SetActive(true);
            return member;
        }

        public override void Return(T member)
        {
            member.transform.SetParent(PoolRoot); //pemite que a pool possa ser executada em runtime sem ficar poluindo a cena
            member.gameObject.SetActive(false);
            base.Return(member);
        }

        protected override T Create()
        {
            T member = base.Create();
            member.transform.SetParent(PoolRoot);
            member.gameObject.SetActive(false);
            return member;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            if (_poolRoot != null)
            {
                // Destroying the root also destroys every member still parented to it, including
                // requested ones the caller never moved.
                Destroy(_poolRoot.gameObject);
            }
        }
    }
}
