// Replacement for the maker's SDK (Dordevel.UI): screens that replace each other, popups that stack over them, and the back key.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dordevel.UI
{
    // Lives on the HUD root; its screens and popups are the inactive children it finds.
    public class ScreenController : MonoBehaviour
    {
        private static ScreenController current;

        private readonly List<AbstractScreen> history = new List<AbstractScreen>();
        private readonly List<AbstractPopup> popups = new List<AbstractPopup>();
        private readonly HashSet<AbstractScreen> initialized = new HashSet<AbstractScreen>();
        private AbstractScreen[] screens;

        public static AbstractScreen Top => current.popups.Count > 0 ? current.popups[current.popups.Count - 1] : current.history.LastOrDefault();

        public static void Show<T>(object[] args = null) where T : AbstractScreen =>
            current.Show(current.screens.OfType<T>().First(), args);

        internal static void Back(AbstractScreen screen)
        {
            if (screen is AbstractPopup popup)
            {
                current.popups.Remove(popup);
                popup.Hide(null);
            }
            else if (current.history.Count > 1 && current.history[current.history.Count - 1] == screen)
            {
                current.history.Remove(screen);
                screen.Hide(null);
                current.Show(current.history[current.history.Count - 1], new object[0]);
            }
        }

        private void Awake()
        {
            current = this;
            screens = GetComponentsInChildren<AbstractScreen>(true);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                Top?.OnBackPressed();
        }

        private void Show(AbstractScreen screen, object[] args)
        {
            if (screen is AbstractPopup popup)
            {
                popups.Remove(popup);
                popups.Add(popup);
            }
            else
            {
                foreach (var open in popups.ToArray())
                    Back(open);
                var shown = history.LastOrDefault();
                if (shown && shown != screen)
                    shown.Hide(null);
                var index = history.IndexOf(screen);
                if (index >= 0)
                    history.RemoveRange(index + 1, history.Count - index - 1);
                else
                    history.Add(screen);
            }
            if (initialized.Add(screen))
                screen.Init();
            screen.Show(args);
        }
    }

    public abstract class AbstractScreen : MonoBehaviour
    {
        public virtual void Init() { }

        public virtual void Show(object[] args = null) => gameObject.SetActive(true);

        public virtual void Hide(Action onHideCallback = null)
        {
            gameObject.SetActive(false);
            onHideCallback?.Invoke();
        }

        // Back to the previous screen.
        public virtual void OnBackPressed() => ScreenController.Back(this);
    }

    // OnBackPressed closes the popup.
    public abstract class AbstractPopup : AbstractScreen { }
}
