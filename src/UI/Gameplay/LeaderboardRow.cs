/*
 * Fills one leaderboard row from a crowd: place, nickname, kills, crowd size as score, experience,
 * alive or dead objects, kills or no-kills objects, skin-colored graphics, a panel color for the
 * local player and a badge. Each serialized reference except graphics is checked before use, so a
 * row prefab may leave any of them unset.
 */
using Gameplay;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Gameplay
{
    public class LeaderboardRow : MonoBehaviour
    {
        [SerializeField] private Image badge = default;
        [SerializeField] private Text place = default;
        [SerializeField] private Text nickname = default;
        [SerializeField] private Text score = default;
        [SerializeField] private Text kills = default;
        [SerializeField] private Text experience = default;
        [SerializeField] private GameObject killsVisible = default;
        [SerializeField] private GameObject killsNone = default;
        [SerializeField] private GameObject aliveVisible = default;
        [SerializeField] private GameObject deadVisible = default;
        [SerializeField] private Sprite badgeWiner = default;
        [SerializeField] private Color badgeWinerColor = default;
        [SerializeField] private Sprite badgeDead = default;
        [SerializeField] private Color badgeDeadColor = default;
        [SerializeField] private Graphic[] graphics = default;
        [SerializeField] private Color colorCommon = default;
        [SerializeField] private Color colorLocalPlayer = default;
        [SerializeField] private Graphic panel = default;

        public void Init(CrowdController.Crowd crowd, int exp, int placeIndex = -1)
        {
            // Without a given place the row's sibling index is used, so rows must be ordered under
            // their parent by rank; the third child gets index 2 and shows "3".
            if (placeIndex < 0)
            {
                placeIndex = transform.GetSiblingIndex();
            }
            if (place)
            {
                place.text = (placeIndex + 1).ToString();
            }
            if (nickname)
            {
                nickname.text = crowd.Player.User.Name;
            }
            // This one kill figure feeds both the kills text and the choice between the kills and
            // no-kills objects.
            var killScore = crowd.Player.User.Statistics.GetChange(Data.Statistics.UserStat.Kill);
            if (kills)
            {
                kills.text = killScore.ToString();
            }
            if (score)
            {
                score.text = crowd.Count.ToString();
            }
            if (experience)
            {
                experience.text = exp.ToString();
            }
            // A crowd with no units counts as dead.
            var alive = crowd.Count > 0;
            aliveVisible?.SetActive(alive);
            deadVisible?.SetActive(!alive);
            killsVisible?.SetActive(killScore > 0);
            killsNone?.SetActive(killScore <= 0);
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].color = crowd.Player.User.Skin.Color;
            }
            if (panel)
            {
                panel.color = crowd.Player.IsLocal ? colorLocalPlayer : colorCommon;
            }
            // Index 0 always gets the winner badge, even when dead; other rows get the dead badge
            // when their crowd is empty and no badge otherwise.
            if (badge)
            {
                badge.enabled = true;
                if (placeIndex == 0)
                {
                    badge.sprite = badgeWiner;
                    badge.color = badgeWinerColor;
                }
                else
                {
                    if (!alive)
                    {
                        badge.sprite = badgeDead;
                        badge.color = badgeDeadColor;
                    } else
                    {
                        badge.enabled = false;
                    }
                }
            }
        }
    }
}
