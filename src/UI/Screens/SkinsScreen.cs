/*
 * Skin selection screen. Show saves the gameplay camera's offset and target height, moves it
 * closer and divides its dimension by the zoom, then selects the user's skin and that skin's kind,
 * which builds the buttons and preview places. Selecting a skin repaints every unit of the local
 * crowd, enables confirm only for owned skins and otherwise shows the unlock progress. SwitchKind
 * cycles kinds, ConfirmChanges saves the selection, and Hide restores the camera and the user's
 * real skin.
 */
using System;
using System.Collections.Generic;
using Data.Skins;
using Data.Statistics;
using Data;
using static Data.Users;
using Gameplay;
using Gameplay.Units;
using UnityEngine;
using UnityEngine.UI;
using Dordevel.Helpers.Attributes;
using Dordevel.Helpers.Extensions;
using Dordevel.Helpers.Singletons;
using Dordevel.UI;
using Dordevel;

namespace UI.Screens
{
    public class SkinsScreen : AbstractScreen
    {
        [SerializeField, Range(1f, 10f)] private float cameraZoom = 2f;
        [SerializeField, Range(0.1f, 5f)] private float cameraDirectionHeight = 1f;
        [SerializeField] private Vector3 cameraOffset = default;
        /// <summary>
        /// Saved in Show and restored in Hide; the dimension uses no saved copy, so Show and Hide
        /// must pair: with zoom 2 a dimension of 10 becomes 5, then 10 again.
        /// </summary>
        private Vector3 cameraOffsetOld;
        private float cameraDirectionHeightOld;
        [SerializeField] private Transform skinButtonsPlace = default;
        [SerializeField] private Transform skinCameraPlace = default;
        [SerializeField] private Image abilityIcon = default;
        [SerializeField] private Text abilityDescription = default;
        [SerializeField] private GameObject skinInfoRoot = default;
        [SerializeField] private Text skinInfoMessage = default;
        [SerializeField] private Slider skinInfoProgress = default;
        [SerializeField] private Text skinInfoCount = default;
        [SerializeField] private GridLayoutGroup skinsGrid = default;
        [SerializeField] private Button confirmButton = default;
        
        private Skin _selectedSkin;
        /// <summary>
        /// Runs its full preview on every assignment, even an unchanged one, and reads localUser,
        /// so localUser must be set first, as Show does.
        /// </summary>
        private Skin SelectedSkin
        {
            get => _selectedSkin;
            set
            {
                _selectedSkin = value;
                foreach (var unit in SingletonBehaviour<CrowdController>.Instance.LocalPlayerCrowd.Units)
                {
                    var unitView = unit.GetComponentInChildren<UnitView>();
                    if (unitView)
                    {
                        unitView.Skin = _selectedSkin;
                    }
                }

                var interactable = localUser.IsOwned(_selectedSkin);
                if (confirmButton)
                {
                    confirmButton.interactable = interactable;
                }
                skinInfoRoot?.SetActive(!interactable);
                if (!interactable)
                {
                    // Without a condition the info root still shows, but its texts keep their
                    // earlier values.
                    var condition = SingletonScriptableObject<ContentController>.Instance.GetCondition(_selectedSkin);
                    if (condition != null)
                    {
                        if (skinInfoCount)
                        {
                            skinInfoCount.text = $"{condition.Progress}/{condition.ProgressMax}";
                        }
                        if (skinInfoProgress)
                        {
                            skinInfoProgress.maxValue = condition.ProgressMax;
                            skinInfoProgress.value = condition.Progress;
                        }
                        if (skinInfoMessage)
                        {
                            skinInfoMessage.text = LocalizeText.FirstLetterToUpper(condition.Message);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Read-only in the inspector; changes go through CurrentKind so each one rebuilds the
        /// grid.
        /// </summary>
        [SerializeField, ReadOnly] private Kind _currentKind = default;
        private Kind CurrentKind
        {
            get => _currentKind;
            set
            {
                _currentKind = value;
                Rebuild();
            }
        }
        private List<SkinButton> skinButtons;
        private List<SkinPlace> skinPlaces;
        private User localUser;

        /// <summary>
        /// Reloads localUser from the Users singleton before writing, then logs the skin name and
        /// its color as hex RGB before closing the screen.
        /// </summary>
        public void ConfirmChanges()
        {
            localUser = SingletonScriptableObject<Users>.Instance.Local;
            localUser.Skin = SelectedSkin;
            Amplitude.Instance.logEvent("change_skin", new System.Collections.Generic.Dictionary<string, object> {
                ["skin"] = localUser.Skin.name,
                ["color"] = ColorUtility.ToHtmlStringRGB(localUser.Skin.Color)
            });
            SoundManager.PlayClick();
            OnBackPressed();
        }

        public override void Show(System.Object[] args = null)
        {
            base.Show(args);

            var gameplayCamera = SingletonBehaviour<GameplayCamera>.Instance;
            cameraOffsetOld = gameplayCamera.targetOffsetLocal;
            gameplayCamera.targetOffsetLocal = cameraOffset;
            // Divides rather than sets, so the zoom is relative to whatever dimension the camera
            // had.
            gameplayCamera.InitialDimension /= cameraZoom;
            cameraDirectionHeightOld = gameplayCamera.TargetHeight;
            gameplayCamera.TargetHeight = cameraDirectionHeight;
            localUser = SingletonScriptableObject<Users>.Instance.Local;
            SelectedSkin = localUser.Skin;
            // Matches the user's own kind, so Rebuild keeps the skin just selected.
            CurrentKind = SelectedSkin.Kind;
        }

        public override void Hide(Action onHideCallback)
        {
            base.Hide(onHideCallback);

            var gameplayCamera = SingletonBehaviour<GameplayCamera>.Instance;
            gameplayCamera.targetOffsetLocal = cameraOffsetOld;
            gameplayCamera.InitialDimension *= cameraZoom;
            gameplayCamera.TargetHeight = cameraDirectionHeightOld;
            // Resets the crowd preview to the user's saved skin, so a choice left unconfirmed is
            // dropped.
            SelectedSkin = SingletonScriptableObject<Users>.Instance.Local.Skin;
            // skinButtons is filled by Rebuild, so Hide relies on Show having run first.
            foreach (var button in skinButtons)
            {
                button.Deinit();
            }
        }

        public void SwitchKind(bool prev = false)
        {
            var kinds = SingletonScriptableObject<Skins>.Instance.Kinds;
            // If the current kind is not in the list the index stays 0, so the step starts from
            // the first kind.
            var index = 0;
            for (int i = 0; i < kinds.Count; i++)
            {
                if (kinds[i] == CurrentKind)
                {
                    index = i;
                    break;
                }
            }
            // Stepping back from index 0 gives -1 before Mod brings it into the list's range.
            index = (prev ? index - 1 : index + 1).Mod(kinds.Count);
            CurrentKind = kinds[index];
            Rebuild();
        }

        private void Rebuild()
        {
            var skins = SingletonScriptableObject<Skins>.Instance[CurrentKind];
            // Without a grid, columns are ceil(sqrt(count)); for 10 skins that gives 4. Rows round
            // up, so 10 skins in 4 columns gives (4, 3).
            var constraintCount = skinsGrid ? skinsGrid.constraintCount : Mathf.CeilToInt(Mathf.Sqrt(skins.Count));
            var constrainSize = new Vector2Int(constraintCount, Mathf.CeilToInt((float)skins.Count / constraintCount));
            // Selection order: the user's own skin if it is of this kind, else the first owned
            // skin of the kind, else a random one of the kind.
            if (localUser.Skin.Kind == CurrentKind)
            {
                SelectedSkin = localUser.Skin;
            }
            else
            {
                for (int i = 0; i < skins.Count; i++)
                {
                    if (localUser.IsOwned(skins[i]))
                    {
                        SelectedSkin = skins[i];
                        break;
                    }
                }
                // No owned skin leaves the previous selection, which is of another kind, so this
                // check catches it.
                if (SelectedSkin.Kind != CurrentKind)
                {
                    SelectedSkin = skins.GetRandom();
                }
            }
            skinButtonsPlace.GetChildOrClone(skins.Count - 1, ref skinButtons);
            for (int i = 0; i < skins.Count; i++)
            {
                var skin = skins[i];
                ContentController.DeliveryCondition condition = null;
                if (!localUser.IsOwned(skin))
                {
                    condition = SingletonScriptableObject<ContentController>.Instance.GetCondition(skin);
                }
                // skin is declared inside the loop, so each button's closure selects its own skin.
                skinButtonsPlace.GetChildOrClone(i, ref skinButtons).Init(constrainSize, skin == SelectedSkin, () =>
                {
                    SelectedSkin = skin;
                }, condition);
                skinCameraPlace.GetChildOrClone(i, ref skinPlaces).Init(constrainSize, skin);
            }
            // A kind with fewer skins than the last one leaves extra buttons, which are destroyed
            // from the end.
            while (skins.Count < skinButtons.Count)
            {
                Destroy(skinButtons[skinButtons.Count - 1]?.gameObject);
                skinButtons.RemoveAt(skinButtons.Count - 1);
            }

            if (abilityIcon)
            {
                abilityIcon.sprite = CurrentKind.Ability.Icon;
            }

            if (abilityDescription)
            {
                var dataList = new List<string>();
                // Speed shows only when it differs from 1 by more than 0.05: 1.04 is omitted, 1.5
                // shows "x1.5" and 2 shows "x2" under the 0.# format.
                if (Mathf.Abs(CurrentKind.Ability.speedRatio - 1f) > 0.05f)
                {
                    dataList.Add(LocalizeText.FirstLetterToUpper($"{Localizator.s("ability_speed")} x{CurrentKind.Ability.speedRatio:0.#}"));
                }
                if (CurrentKind.Ability.noclipMode)
                {
                    dataList.Add(LocalizeText.FirstLetterToUpper(Localizator.s("ability_noclip")));
                }
                // With neither speed nor noclip the description is empty.
                abilityDescription.text = string.Join("\n", dataList);
            }
        }
    }
}
