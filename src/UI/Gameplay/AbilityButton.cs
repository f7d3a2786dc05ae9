/*
 * Drives the local player's ability button: it shows the crowd's ability charge as a fill amount,
 * allows clicks only while the crowd reports the ability usable, and on click logs the use, plays
 * a sound and marks the ability as in use. Awake reads the local player's crowd from the
 * CrowdController singleton, so that crowd must already exist when this object wakes.
 */
using Data;
using Gameplay;
using Gameplay.Units;
using UnityEngine;
using UnityEngine.UI;
using Dordevel;
using Dordevel.Helpers.Singletons;

namespace UI.Gameplay
{
    [RequireComponent(typeof(UnityEngine.UI.Button))]
    public class AbilityButton : MonoBehaviour
    {
        [SerializeField] private Image progress = default;
        [SerializeField] private Image icon = default;

        private Button button;
        /// <summary>
        /// Filled with every Graphic on this object and its children, so toggling input covers the
        /// whole button.
        /// </summary>
        private Graphic[] graphics;
        private CrowdController.Crowd crowd;
        /// <summary>
        /// Setting this also switches raycastTarget on every cached graphic, so a disabled button
        /// lets touches pass through to whatever lies below it.
        /// </summary>
        private bool Interactable
        {
            get => button.interactable;
            set
            {
                button.interactable = value;
                for (int i = 0; i < graphics.Length; i++)
                {
                    graphics[i].raycastTarget = value;
                }
            }
        }

        private void Awake()
        {
            button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);
            graphics = GetComponentsInChildren<Graphic>();
            // Update writes progress.fillAmount without a check, so the component disables itself
            // when no progress image is set.
            if (progress == null)
            {
                enabled = false;
            }
            crowd = SingletonBehaviour<CrowdController>.Instance.LocalPlayerCrowd;
            if (progress)
            {
                progress.fillAmount = 0f;
            }
            Interactable = true;
            if (icon)
            {
                icon.sprite = crowd.Player.User.Skin.Kind.Ability.Icon;
            }
        }

        private void OnClick()
        {
            // Turning input off at once blocks a second click before the next Update, which sets
            // it again from IsAbilityCanUse.
            Interactable = false;
            SingletonScriptableObject<Users>.Instance.Local.Statistics.Log(Data.Statistics.UserStat.AbilityUsed);
            SoundManager.Play("ELECTRIC Power Up 01");
            crowd.IsAbilityInUse = true;
        }

        private void Update()
        {
            // lerp is the share of a fixed step that this frame took: at 60 fps with a 0.02 s
            // fixed step it is about 0.83, so the fill moves 83% of the way to the charge. Frames
            // as long as a fixed step or longer snap straight to the charge.
            var lerp = Time.deltaTime / Time.fixedDeltaTime;
            if (lerp < 1f)
            {
                progress.fillAmount += (crowd.AbilityCharge - progress.fillAmount) * lerp;
            }
            else
            {
                progress.fillAmount = crowd.AbilityCharge;
            }

            Interactable = crowd.IsAbilityCanUse;
        }
    }
}
