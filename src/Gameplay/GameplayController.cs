/*
 * Runs the gameplay scene's setup and its one-way state machine. The Start coroutine initializes
 * the scene's singleton controllers in a fixed order and waits a frame after each one. Controllers
 * that are absent are skipped, and later controllers may then receive null. Setting State fires
 * the start and finish events and records the start and finish times.
 */
using Data;
using System.Collections;
using UI;
using UnityEngine;
using UnityEngine.Events;
using Dordevel.Helpers.Singletons;
using Gameplay.Paths;
using Gameplay.Units;
using Gameplay.Bonuses;

namespace Gameplay
{
    public class GameplayController : Scenes.SceneInitializer<GameplayController>
    {
        public readonly UnityEvent OnWillStart = new UnityEvent();
        public readonly UnityEvent OnStarted = new UnityEvent();
        public readonly UnityEvent OnFinished = new UnityEvent();
        
        public enum GameState
        {
            PreStart,
            Started,
            Finished,
        }

        /// <summary>
        /// The setter only accepts the state directly after the current one, so PreStart goes to
        /// Started goes to Finished. Other values are ignored: going back, setting the same state,
        /// or skipping from PreStart straight to Finished.
        /// </summary>
        public GameState State
        {
            get => state;
            private set
            {
                if (state + 1 != value)
                    return;

                state = value;

                switch (state)
                {
                    case GameState.Started:
                        GameStartTime = Time.timeSinceLevelLoad;
                        // OnWillStart is raised before OnStarted, so its listeners run before
                        // OnStarted's. PlayersController fills the roster there.
                        OnWillStart.Invoke();
                        OnStarted.Invoke();
                        break;

                    case GameState.Finished:
                        GameFinishTime = Time.timeSinceLevelLoad;
                        OnFinished.Invoke();
                        break;
                }
            }
        }

        /// <summary>
        /// Assigning false asks for PreStart. No state is followed by PreStart, so the setter
        /// always ignores it. IsFinished = true is honoured only from Started.
        /// </summary>
        public bool IsStarted { get => State >= GameState.Started;    set => State = value ? GameState.Started  : GameState.PreStart; }
        public bool IsFinished { get => State >= GameState.Finished; set => State = value ? GameState.Finished : GameState.PreStart; }

        /// <summary>
        /// While a time is still unset (-1), the current level time is returned. GameTime is
        /// therefore 0 before the start. After the start it grows with elapsed time until the
        /// finish fixes it.
        /// </summary>
        public float GameStartTime { get => _gameStartTime < 0f ? Time.timeSinceLevelLoad : _gameStartTime; private set => _gameStartTime = value; }
        public float GameFinishTime { get => _gameFinishTime < 0f ? Time.timeSinceLevelLoad : _gameFinishTime; private set => _gameFinishTime = value; }
        public float GameTime => GameFinishTime - GameStartTime;

        /// <summary>
        /// Order matters because each controller is handed the ones set up before it. Crowds get
        /// players, units get crowds and paths, and the game mode and camera get units. Progress is
        /// reported as 0 at the start and 1 at the end, with indeterminate progress after each
        /// step.
        /// </summary>
        protected override IEnumerator Start()
        {
            OnInitProgress.Invoke(0f);
            SingletonScriptableObject<ContentController>.Instance.Init(this);
            
            var players = PlayersController.Instance;
            if (players)
            {
                players.Init(this);
                
                NotifyInfiniteInitProgress();
                yield return null;
            }

            var paths = PathsController.Instance;
            if (paths)
            {
                paths.Init();

                NotifyInfiniteInitProgress();
                yield return null;
            }

            var crowds = CrowdController.Instance;
            if (crowds)
            {
                // players is null here if no PlayersController exists.
                crowds.Init(players);
                
                NotifyInfiniteInitProgress();
                yield return null;
            }

            var units = UnitsController.Instance;
            if (units)
            {
                units.Init(this, crowds, paths);

                NotifyInfiniteInitProgress();
                yield return null;
            }

            var bonuses = BonusesController.Instance;
            if (bonuses)
            {
                bonuses.Init(this);

                NotifyInfiniteInitProgress();
                yield return null;
            }

            var gameMode = GameModeController.Instance;
            if (gameMode)
            {
                gameMode.Init(this, units);

                NotifyInfiniteInitProgress();
                yield return null;
            }

            var camera = GameplayCamera.Instance;
            if (camera)
            {
                camera.Init(units);

                NotifyInfiniteInitProgress();
                yield return null;
            }

            var hud = HUDController.Instance;
            if (hud)
            {
                hud.Init(this);

                NotifyInfiniteInitProgress();
                yield return null;
            }

            OnInitProgress.Invoke(1f);
            OnInitialized.Invoke(this);
        }

        private GameState state = GameState.PreStart;
        
        private float _gameStartTime = -1f;
        private float _gameFinishTime = -1f;
    }
}
