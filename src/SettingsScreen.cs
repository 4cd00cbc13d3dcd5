using CalreFen;
using UnityEngine;
using UnityEngine.UI;

namespace LaserMan
{
    public class SettingsScreen : Simpleton<SettingsScreen>
    {
        public float cursorSensitivity = 1;
        public bool invertCamX;
        public bool invertCamY;
        public bool isOpen;

        public GameObject panel;
        public Slider sensitivitySlider;
        public Toggle invertCamXToggle;
        public Toggle invertCamYToggle;

        private void Start()
        {
            sensitivitySlider.value = cursorSensitivity;
            invertCamXToggle.isOn = invertCamX;
            invertCamYToggle.isOn = invertCamY;
            sensitivitySlider.onValueChanged.AddListener(value => cursorSensitivity = value);
            invertCamXToggle.onValueChanged.AddListener(value => invertCamX = value);
            invertCamYToggle.onValueChanged.AddListener(value => invertCamY = value);
            panel.SetActive(isOpen);
        }

        /// <summary>
        /// The panel is used with the system cursor, so it is freed while the panel is open.
        /// </summary>
        public void Show()
        {
            isOpen = true;
            panel.SetActive(true);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        public void Hide()
        {
            isOpen = false;
            panel.SetActive(false);
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }
    }
}
