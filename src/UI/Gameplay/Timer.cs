using Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Gameplay
{
    /// <summary>
    /// The time left in the match as minutes and seconds, rounded up.
    /// </summary>
    public class Timer : MonoBehaviour
    {
        [SerializeField] private Text label = default;

        private GameModeController mode;

        public void Init(GameModeController mode)
        {
            this.mode = mode;
        }

        private void Update()
        {
            if (mode == null)
            {
                return;
            }
            int seconds = Mathf.CeilToInt(mode.TimeLeft);
            label.text = $"{seconds / 60}:{seconds % 60:00}";
        }
    }
}
