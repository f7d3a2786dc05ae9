/*
 * Popup that presents one reward: a rank reached through experience, a new skin, or a new kind
 * previewed with a random skin of that kind. The argument-array Show picks one of three typed
 * overloads by the count and types of its arguments, and arguments that match none leave the popup
 * showing its earlier content. Skin and kind rewards are logged to Amplitude. Closing asks the
 * HUDController for another reward and restarts the scene with an interstitial ad when it reports
 * none.
 */
using Data.Skins;
using static Data.Users;
using Gameplay.Units;
using UnityEngine;
using UnityEngine.UI;
using Dordevel.UI;
using Dordevel;
using Dordevel.Helpers.Extensions;
using Dordevel.Helpers.Singletons;

namespace UI.Screens
{
    public class RewardPopup : AbstractPopup
    {
        [SerializeField] private LocalizeText title = default;
        [SerializeField] private GameObject rankReward = default;
        [SerializeField] private Text rank = default;
        [SerializeField] private GameObject skinReward = default;
        [SerializeField] private UnitView unitView = default;

        public override void Show(System.Object[] args = null)
        {
            base.Show(args);

            // Checked by position, so the pair must come as a User followed by a Score.
            if (args?.Length == 2 && args[0] is User && args[1] is Score)
            {
                Show((User)args[0], (Score)args[1]);
                return;
            }

            // A single argument is tried as a Skin first, then as a Kind.
            if (args?.Length == 1)
            {
                if (args[0] is Skin)
                {
                    Show((Skin)args[0]);
                    return;
                }
                if (args[0] is Kind)
                {
                    Show((Kind)args[0]);
                    return;
                }
            }
        }

        public void Show(User user, Score score)
        {
            if (title)
            {
                // The enum name goes into the key, so Score.Experience gives "reward_Experience".
                title.ID = $"reward_{score}";
            }
            // Only experience activates the rank block. For other scores, both reward objects keep
            // whatever state they had.
            if (score == Score.Experience)
            {
                if (rank)
                {
                    rank.text = user.Rank.ToString();
                }
                SetActiveReward(rankReward);
            }
            // The chime plays for every score, not only for experience.
            SoundManager.Play("SUCCESS CHIME Bells Sparkle Tune 04");
        }

        public void Show(Skin skin)
        {
            if (title)
            {
                title.ID = $"reward_skin";
            }
            if (unitView)
            {
                unitView.Skin = skin;
                unitView.State = UnitView.Animation.Move;
            }
            SetActiveReward(skinReward);

            // Logs the skin asset's name together with the names of its kind and material.
            Amplitude.Instance.logEvent("reward_skin", new System.Collections.Generic.Dictionary<string, object> {
                { "name", skin.name },
                { "kind", skin.Kind.name },
                { "material", skin.Material.name }
            });
        }

        public void Show(Kind kind)
        {
            if (title)
            {
                title.ID = $"reward_kind";
            }
            if (unitView)
            {
                // Previews a random skin of the kind, not one chosen from the user's skins.
                var skins = SingletonScriptableObject<Skins>.Instance[kind];
                unitView.Skin = skins.GetRandom();
                unitView.State = UnitView.Animation.Move;
            }
            SetActiveReward(skinReward);

            Amplitude.Instance.logEvent("reward_kind", new System.Collections.Generic.Dictionary<string, object> {
                { "name", kind.name }
            });
        }

        /// <summary>
        /// Passing either reward object shows it and hides the other; passing anything else hides
        /// both.
        /// </summary>
        public void SetActiveReward(GameObject rewardObject)
        {
            rankReward?.SetActive(rankReward == rewardObject);
            skinReward?.SetActive(skinReward == rewardObject);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // When CheckReward returns false the scene restarts and an interstitial is requested;
            // otherwise only the click sound follows.
            if (!SingletonBehaviour<HUDController>.Instance.CheckReward())
            {
                SingletonBehaviour<Scenes.ScenesController>.Instance.Restart();
                DordevelLocator.getPlugin().ShowInterstitial();
            }
            SoundManager.PlayClick();
        }
    }
}
