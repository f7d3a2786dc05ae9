/*
 * Shows the local user's kill count by counting Kill events from that user's statistics; Init
 * subscribes and OnDestroy unsubscribes.
 */
using Data;
using UnityEngine;
using UnityEngine.UI;
using Dordevel.Helpers.Singletons;

namespace UI.Gameplay
{
    public class KillsCount : MonoBehaviour
    {
        [SerializeField] private Text count = default;

        public void Init()
        {
            SingletonScriptableObject<Users>.Instance.Local.Statistics.OnChanged.AddListener(OnStatisticChanged);
            // The counter starts at -1, so this call brings it to 0 and writes "0"; each later
            // Kill event adds one whatever its value argument.
            OnStatisticChanged(Data.Statistics.UserStat.Kill, 0, null);
        }

        private void OnDestroy()
        {
            SingletonScriptableObject<Users>.Instance.Local.Statistics.OnChanged.RemoveListener(OnStatisticChanged);
        }

        private void OnStatisticChanged(Data.Statistics.UserStat type, int value, object info)
        {
            if (type == Data.Statistics.UserStat.Kill)
            {
                killsCount++;
                if (count)
                {
                    count.text = killsCount.ToString();
                }
            }
        }

        private int killsCount = -1;
    }
}
