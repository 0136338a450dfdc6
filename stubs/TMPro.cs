// Plain stand-in for TextMesh Pro, so that the game's scripts run headless. Nothing is drawn:
// setting a text prints it to the console as "[object name] text".
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        string shown = string.Empty;
        public Color color = Color.white;
        public int maxVisibleCharacters = 99999;

        public string text
        {
            get => shown;
            set
            {
                shown = value;
                Debug.Log("[" + name + "] " + value);
            }
        }
    }
}
