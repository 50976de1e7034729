using UnityEngine;

namespace BraraVan.Base
{
    /// <summary>
    /// A particle effect that places copies of itself; each copy removes itself when its time
    /// is over.
    /// </summary>
    public class Particler : MonoBehaviour
    {
        [SerializeField] private float duration = 1f;

        private Transform target;
        private bool alignRotation;
        private Vector3 offset;
        private float endTime;

        public GameObject Instantiate(Vector3 position)
        {
            return Object.Instantiate(gameObject, position, Quaternion.identity);
        }

        /// <summary>
        /// Keeps the effect at the offset from the target that it has now, turned with the
        /// target when alignRotation is set.
        /// </summary>
        public void Follow(Transform target, bool alignRotation)
        {
            this.target = target;
            this.alignRotation = alignRotation;
            offset = transform.position - target.position;
        }

        private void Start()
        {
            endTime = Time.time + duration;
        }

        private void Update()
        {
            if (target != null)
            {
                transform.position = target.position + offset;
                if (alignRotation)
                    transform.rotation = target.rotation;
            }

            if (Time.time >= endTime)
                Destroy(gameObject);
        }
    }
}
