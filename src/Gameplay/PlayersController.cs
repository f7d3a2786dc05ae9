/*
 * Builds the match roster. Init adds the local player and subscribes to the gameplay controller's
 * OnWillStart. When that fires, the roster is filled to nine with random users, the local player
 * is swapped into a random slot, and OnPlayersJoined is raised with the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;
using Data.Skins;

namespace Gameplay
{
    public class PlayersController : SingletonBehaviour<PlayersController>
    {
        private const int playersCount = 9;

        [System.Serializable]
        public class Player
        {
            public readonly bool IsLocal;
            public readonly Data.Users.User User;

            public Player(bool isLocal, Data.Users.User user)
            {
                IsLocal = isLocal;
                User = user;
            }
        }

        public readonly UnityEvent<IReadOnlyList<Player>> OnPlayersJoined = new UnityEventConcrete<IReadOnlyList<Player>>();

        private List<Player> players = new List<Player>();

        protected override bool Destroyable => true;
        public IReadOnlyList<Player> Players => players;
        public Player LocalPlayer { get; set; }


        public void Init(GameplayController gameplay)
        {
            gameplay.OnWillStart.AddListener(JoinNonLocalPlayers);

            var users = Data.Users.Instance;

            LocalPlayer = new Player(true, users.Local);
            players.Add(LocalPlayer);
        }

        private void JoinNonLocalPlayers()
        {
            // The color sequence is reset from the local player's skin color before the other
            // users are drawn.
            Skins.Instance.ResetRandomColorSequence(LocalPlayer.User.Skin.Color);
            var users = Data.Users.Instance;

            while (players.Count < playersCount)
            {
                var player = new Player(false, users.NextRandom);
                players.Add(player);
            }

            // Swaps slot 0 with a random slot. This relies on the local player being at index 0,
            // where Init put it. When the random index is 0, the list stays the same.
            int localPlayerIndex = Random.Range(0, playersCount);
            players[0] = players[localPlayerIndex];
            players[localPlayerIndex] = LocalPlayer;
            OnPlayersJoined.Invoke(players);
        }
    }
}
