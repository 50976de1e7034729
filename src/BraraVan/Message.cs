using UnityEngine;
using BraraVan.Base.Helpers;

namespace BraraVan
{
    /// <summary>
    /// A floating text at a world point: it drifts away at its speed, turned from straight up by
    /// its angle, fades out over its time and then removes itself.
    /// </summary>
    public class Message : MonoBehaviour
    {
        private string text;
        private float time;
        private Color color;
        private float size;
        private Vector3 velocity;
        private float startTime;

        public Message CreateNew(string text, float time, Vector3 position, Color color, float size, float speed, float angle)
        {
            var msg = Instantiate(this, position, Quaternion.identity);
            msg.text = text;
            msg.time = time;
            msg.color = color;
            msg.size = size;
            msg.velocity = Quaternion.AngleAxis(angle, Main.Inst.Player.Cam.transform.forward) * Vector3.up * speed;
            msg.startTime = Time.time;
            return msg;
        }

        private void Update()
        {
            if (Time.time - startTime >= time)
            {
                Destroy(gameObject);
                return;
            }
            transform.position += velocity * Time.deltaTime;
        }

        private void OnGUI()
        {
            Vector3 p = Main.Inst.Player.Cam.WorldToScreenPoint(transform.position);
            if (p.z <= 0f)
                return;

            GUI.color = color.WithAlpha(1f - (Time.time - startTime) / time);
            GUI.Label(new Rect(p.x - 150f * size, Screen.height - p.y - 25f * size, 300f * size, 50f * size), text);
            GUI.color = Color.white;
        }
    }
}
