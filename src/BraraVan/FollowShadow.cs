/*
 * A shadow quad that stays under its follow target at height zero, hides while the target is
 * inactive and destroys itself once the target is gone. The first instance creates the shared
 * SHADOWS object, and every shadow is parented to it.
 */
using UnityEngine;

namespace BraraVan {
	public class FollowShadow : MonoBehaviour
	{
		[SerializeField]
		Transform quad;
		public Transform follow;

		Renderer render;
		static Transform parent;

		void Awake ()
		{
			if (parent == null) {
				parent = new GameObject ("SHADOWS").transform;
			}
			transform.SetParent (parent);
		}
		public void SetSize(float s)
		{
			quad.localScale = Vector3.one * s;
		}
		void Start()
		{
			// Overlapping shadow quads are separated by a small random height of up to 0.02.
			quad.localPosition += Vector3.up * Random.value * 0.02f;
			render = quad.GetComponent<Renderer> ();
		}
		void Update()
		{
			if (follow == null) {
				Destroy (gameObject);
				return;
			}
			bool enabled = follow.gameObject.activeInHierarchy;
			render.enabled = enabled;
			if (enabled) {
				Vector3 pos = follow.transform.position;
				transform.position = new Vector3 (pos.x, 0f, pos.z);
			}
		}

	}
}
