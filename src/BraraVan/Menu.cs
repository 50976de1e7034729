/*
 * Shows the title menu using Unity's immediate-mode GUI. Start plays the menu music and frees the
 * cursor. Each OnGUI pass rescales the GUI, then draws either the main buttons or one of three
 * help pages, depending on the help counter. Start Game loads the scene named "game".
 */
using UnityEngine;

namespace BraraVan
{
    public class Menu : MonoBehaviour
    {
        public AudioClip musicTrack = null;
        public GUISkin skin = null;
        private float sw;
        private float sh;
        private float sfactor;
        /// <summary>
        /// Selects what OnGUI draws: 0 is the main menu and 1 to 3 are help pages. Continue steps
        /// through them modulo 4, so the button on page 3 returns to 0.
        /// </summary>
        private int help = 0;

        private void Start()
        {
            Base.Music.Play(musicTrack, 0.25f, 3f);
            // Player locks and hides the cursor during play, so the menu makes it visible and free
            // again.
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Base.Music.globalVolume = 0.75f;
        }

        private void OnGUI()
        {
            GUI.skin = skin;
            // The scale is screen width over a 1200-unit design width. Above 1 it is
            // square-rooted, so large screens enlarge the GUI more slowly. For example, 1920 wide
            // gives 1.6, which becomes about 1.265.
            sfactor = Screen.width / 1200f;
            if (sfactor > 1f) sfactor = Mathf.Sqrt(sfactor);
            // sw and sh are the virtual screen size after scaling, so fractional rects still span
            // the real screen. At 1920 wide with scale about 1.265, sw is about 1518.
            sw = Screen.width / sfactor;
            sh = Screen.height / sfactor;
            GUIUtility.ScaleAroundPivot(new Vector2(sfactor, sfactor), Vector2.zero);

            if (help == 0)
            {
                GUI.Label(new Rect(sw * 0.1f, sh * 0.05f, sw * 0.8f, sh * 0.35f), "They Look Strange And Have To Die", "title");
                GUI.Label(new Rect(0, sh * 0.4f, sw, sh * 0.1f), "a 7drl by braravan, made in 2017", "subtitle");

                if (GUI.Button(new Rect(sw * 0.2f, sh * 0.5f, sw * 0.6f, sh * 0.1f), "Start Game"))
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("game");
                }

                if (GUI.Button(new Rect(sw * 0.2f, sh * 0.61f, sw * 0.6f, sh * 0.1f), "Help & Credits"))
                {
                    help = 1;
                }

                if (GUI.Button(new Rect(sw * 0.2f, sh * 0.72f, sw * 0.6f, sh * 0.1f), "Music volume: " + Mathf.RoundToInt(Base.Music.globalVolume * 100) + "%"))
                {
                    // Volume cycles in 0.25 steps and wraps at 2. Starting from 0.75 it goes 1.0,
                    // 1.25, 1.5, 1.75, then 0, so the label ranges from 0% to 175%.
                    Base.Music.globalVolume = (Base.Music.globalVolume + 0.25f) % 2f;
                }

                if (GUI.Button(new Rect(sw * 0.2f, sh * 0.83f, sw * 0.6f, sh * 0.1f), "Exit"))
                {
                    Application.Quit();
                }
            }
            else
            {
                // continue
                if (GUI.Button(new Rect(sw * 0.8f, 15f, sw * 0.19f, sh * 0.1f), "Continue"))
                {
                    help = (help + 1) % 4;
                }

                if (help == 1)
                {
                    GUI.Label(new Rect(sw * 0.1f, sh * 0.18f, sw * 0.8f, sh * 0.7f), "1/3\n\nYou crashlanded on a hostile alien planet, full of hostile aliens. Your goal: SURVIVE! And kill those hostile aliens!\n\nThis is a short game by braravan (www.braravan.example) created for the 7DRL Challenge 2017.\n\nMusic credits:\n\n* Myuu (1 track)\n* www.purple-planet.com (2 tracks)\n", "label");
                }
                else if (help == 2)
                {
                    GUI.Label(new Rect(sw * 0.1f, sh * 0.18f, sw * 0.8f, sh * 0.7f), "2/3\n\nControls:\n\nWASD - Movement\nRight Click - Look around\nSpace - Wait\nTab - Inventory\nESC - Back to menu\n\nYou can also use the mouse for everything.", "label");
                }
                else if (help == 3)
                {
                    GUI.Label(new Rect(sw * 0.1f, sh * 0.18f, sw * 0.8f, sh * 0.7f), "3/3\n\nSome general tips:\n\n* Syringes always increase a skill (3 max).\n* Distance matters a lot - the farther away an enemy is, the more likely you miss a shot.\n* Don't be near bombs after you activated them.\n* The portal activates only when you killed enough aliens.\n* If you don't like your start skills, start a new game.", "label");
                }
            }
        }
    }
}
