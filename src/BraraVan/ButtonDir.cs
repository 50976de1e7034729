/*
 * A direction button whose vertex alpha fades to show whether the player can move along moveDir,
 * which grows while hovered, and which moves the player one step when clicked if the way was open
 * at the last check. Start writes UVs shifted by texOffset and white vertex colours into the mesh
 * so that Update can later tween only the alpha.
 */
using UnityEngine;

namespace BraraVan {
	public class ButtonDir : MonoBehaviour
	{
		[SerializeField]
		Player player;
		[SerializeField]
		Vector3 moveDir = Vector3.forward;
		[SerializeField]
		Vector2 texOffset = Vector2.zero;

		Mesh mesh;
		Color[] colors;

		bool hover;
		bool nowHover;
		bool possible = true;
		Vector3 startScale;

		void Start()
		{
			startScale = transform.localScale;
			MeshFilter mf = GetComponent<MeshFilter> ();
			mesh = mf.mesh;
			Vector2[] uv = mesh.uv;
			colors = mesh.colors;
			// A mesh without vertex colours gives an empty array, so an array is allocated here to
			// hold the alpha values.
			if (colors == null || colors.Length == 0) {
				colors = new Color[mesh.vertexCount];
			}
			// shift uvs
			for (int i = 0; i < mesh.vertexCount; i++) {
				uv [i] += texOffset;
				colors [i] = Color.white;
			}
			mesh.uv = uv;
			mesh.colors = colors;
			mf.sharedMesh = mesh;
		}

		void Update()
		{
			// The way counts as open when a sphere of radius 0.2, cast from one unit above the
			// player, travels one tileSize without hitting anything outside the Player and Circle
			// layers.
			bool nowPossible = ! Physics.SphereCast (new Ray (player.transform.position + Vector3.up, moveDir), 0.2f, Main.Inst.tileSize, 
				~ LayerMask.GetMask ("Player", "Circle"), QueryTriggerInteraction.Ignore);
			if (nowPossible != possible) {
				// The fade starts from the current alpha of vertex 0, so a cancelled tween
				// continues from where it stopped.
				float startA = colors [0].a;
				float endA = nowPossible ? 1f : 0.05f;
				LeanTween.cancel (gameObject);
				LeanTween.value (gameObject, 0f, 1f, player.MoveTime * 0.5f).setOnUpdate ((float f) => {
					float a = Mathf.Lerp (startA, endA, f);
					for (int i = 0; i < mesh.vertexCount; i++) {
						colors [i].a = a;
					}
					mesh.colors = colors;
				});
				possible = nowPossible;
			}

			if (nowHover != hover) {
				transform.localScale = nowHover ? startScale * 1.25f : startScale;
				hover = nowHover;
			}
			// Hover must be called every frame to keep the larger scale.
			nowHover = false;
		}

		public void Hover()
		{
			nowHover = true;
		}

		public void Move()
		{
			if (possible) {
				player.Move (moveDir, 1f);
			}
		}
	}
}
