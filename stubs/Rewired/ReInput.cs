// Stand-in for the Rewired input plug-in: ReInput, the entry point to players and controllers (no joystick is ever connected).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Rewired
{
    /// <summary>
    /// The input system. It is ready as soon as the engine runs. Players read actions from the
    /// typed input; the joystick list stays empty, so the connect and disconnect events are only
    /// there for the code to subscribe to.
    /// </summary>
    public static class ReInput
    {
        private static readonly PlayerHelper s_Players = new PlayerHelper();
        private static readonly ControllerHelper s_Controllers = new ControllerHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public static bool isReady
        {
            get { return UnityEngine.Application.isPlaying; }
        }

        public static PlayerHelper players
        {
            get { return s_Players; }
        }

        public static ControllerHelper controllers
        {
            get { return s_Controllers; }
        }

        public sealed class PlayerHelper
        {
            private readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
            private Player systemPlayer;

            internal PlayerHelper()
            {
            }

            /// <summary>The player with this id (the same object on every call).</summary>
            public Player GetPlayer(int playerId)
            {
                Player player;
                if (!players.TryGetValue(playerId, out player))
                {
                    player = new Player(playerId);
                    players.Add(playerId, player);
                }
                return player;
            }

            /// <summary>The System Player, which is not one of the numbered players.</summary>
            public Player GetSystemPlayer()
            {
                if (systemPlayer == null)
                {
                    systemPlayer = new Player(-1);
                }
                return systemPlayer;
            }

            internal IEnumerable<Player> All()
            {
                foreach (Player player in players.Values)
                {
                    yield return player;
                }
                if (systemPlayer != null)
                {
                    yield return systemPlayer;
                }
            }
        }

        public sealed class ControllerHelper
        {
            private readonly List<Joystick> joysticks = new List<Joystick>();

            internal ControllerHelper()
            {
            }

            /// <summary>The connected joysticks.</summary>
            public IList<Joystick> Joysticks
            {
                get { return new ReadOnlyCollection<Joystick>(joysticks.ToArray()); }
            }

            /// <summary>The connected joystick with this id, or null.</summary>
            public Joystick GetJoystick(int joystickId)
            {
                for (int i = 0; i < joysticks.Count; i++)
                {
                    if (joysticks[i].id == joystickId)
                    {
                        return joysticks[i];
                    }
                }
                return null;
            }
        }
    }
}
