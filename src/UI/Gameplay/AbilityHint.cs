/*
 * Shows a hint by the ability button in two cases: when the local crowd grows to a set size while
 * the hint has never been dismissed in saved prefs, and when the button has gone unused for a set
 * time. Both checks are once-per-second coroutines started in Awake, and each shows the hint only
 * if the button is interactable at that moment. Clicking the button saves the noticed flag,
 * restarts the unused timer and hides the hint.
 */
using System.Collections;
using Data;
using Gameplay;
using UnityEngine;
using UnityEngine.UI;
using Dordevel.Helpers;
using Dordevel.Helpers.Attributes;
using Dordevel.Helpers.Singletons;
using Dordevel;

namespace UI.Gameplay
{
    public class AbilityHint : MonoBehaviour
    {
        [SerializeField, Range(2, 300)] private float showWhenCrowdSize = 10f;
        [SerializeField, Range(0, 300)] private float showWhenNotUsedDuration = 60f;
        [SerializeField] private Button abilityButton;
        [SerializeField] private Animator animator;
        [SerializeField] private GameObject view;

        private const string keyNoticed = "AbilityHint_Noticed";
        /// <summary>
        /// Awake overwrites this with the level time; MaxValue keeps NotUseDuration negative until
        /// then.
        /// </summary>
        private float lastUseTime = float.MaxValue;
        private float NotUseDuration => Time.timeSinceLevelLoad - lastUseTime;
        
        private static bool IsNoticed
        {
            get => Dordevel.SavePrefs.Get(keyNoticed, false);
            set => Dordevel.SavePrefs.Set(keyNoticed, value);
        }

        public void FlipX()
        {
            transform.localEulerAngles += new Vector3(0f, 180f, 0f);
        }

        /// <summary>
        /// The getter reads view.activeInHierarchy, so the setter returns early when the view
        /// already matches; the animator runs only while the hint is shown.
        /// </summary>
        private bool Show
        {
            get => view.activeInHierarchy;
            set
            {
                if (Show == value)
                {
                    return;
                }
                view?.SetActive(value);
                if (animator)
                {
                    animator.enabled = value;
                }
            }
        }

        private void OnAbilityButtonClick()
        {
            IsNoticed = true;
            lastUseTime = Time.timeSinceLevelLoad;
            Show = false;
        }

        private void Awake()
        {
            Show = false;
            lastUseTime = Time.timeSinceLevelLoad;
            if (!IsNoticed)
            {
                StartCoroutine(ShowWhenCrowdSizeRoutine());
            }
            abilityButton?.onClick.AddListener(OnAbilityButtonClick);
            StartCoroutine(ShowWhenNotUsed());
        }

        /// <summary>
        /// Polls the local crowd size each second; with the default of 10, a crowd of 9 keeps
        /// waiting.
        /// </summary>
        private IEnumerator ShowWhenCrowdSizeRoutine()
        {
            while (SingletonBehaviour<CrowdController>.Instance.LocalPlayerCrowd.Count < showWhenCrowdSize)
            {
                yield return WaitFor.Second;
            }
            // The button state is checked once, after the size is reached; if it is not
            // interactable then, this routine ends without showing anything.
            if (abilityButton.interactable)
            {
                Show = true;
            }
        }

        /// <summary>
        /// The wait restarts on its own whenever a click resets lastUseTime, but after the
        /// threshold passes the button is checked a single time and the routine ends.
        /// </summary>
        private IEnumerator ShowWhenNotUsed()
        {
            while (NotUseDuration < showWhenNotUsedDuration)
            {
                yield return WaitFor.Second;
            }
            if (abilityButton.interactable)
            {
                Show = true;
            }
        }
    }
}
