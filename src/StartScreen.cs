using CalreFen;
using UnityEngine;
using UnityEngine.UI;

namespace LaserMan
{
    public class StartScreen : Simpleton<StartScreen>
    {
        public bool hasStarted;
        public GameObject panel;
        public Button startButton;

        private void Start()
        {
            startButton.onClick.AddListener(StartGame);
            // The intro's end hands control to the player.
            Interactor.i.introDirector.stopped += director => Interactor.i.IntroEnded();
        }

        public void StartGame()
        {
            hasStarted = true;
            panel.SetActive(false);
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;

            Interactor.i.isInIntro = true;
            Interactor.i.Freeze();
            Interactor.i.HideCursor();
            Interactor.i.introDirector.Play();
        }
    }
}
